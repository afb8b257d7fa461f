// Stand-in for the Windows Image Acquisition scanner device (namespace WIA), not a scanner driver.
// The setting WIA_SCANNER_FOLDER names a folder holding one image per scanner: the file name is the
// scanner's name and the image is what lies on its glass, seen at 100 DPI. A transfer renders that image at the
// requested resolution, gray for the grayscale and text intents, encoded in the requested format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace WIA
{
    public enum WiaDeviceType { UnspecifiedDeviceType = 0, ScannerDeviceType = 1, CameraDeviceType = 2, VideoDeviceType = 3 }

    public enum WiaImageIntent { wiaImageIntentColorImage = 1, wiaImageIntentGrayscaleImage = 2, wiaImageIntentTextImage = 4 }

    /// <summary>The format IDs are those of GDI+'s image formats.</summary>
    public static class FormatID
    {
        public const string wiaFormatBMP = "{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}";
        public const string wiaFormatJPEG = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";
        public const string wiaFormatPNG = "{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}";
        public const string wiaFormatGIF = "{B96B3CB0-0728-11D3-9D7B-0000F81EF32E}";
        public const string wiaFormatTIFF = "{B96B3CB1-0728-11D3-9D7B-0000F81EF32E}";
    }

    public interface DeviceManager
    {
        IEnumerable<DeviceInfo> DeviceInfos { get; }
    }

    public class DeviceManagerClass : DeviceManager
    {
        public IEnumerable<DeviceInfo> DeviceInfos
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("WIA_SCANNER_FOLDER");
                if (folder == null || !Directory.Exists(folder))
                    return new DeviceInfo[0];
                return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Select(f => new DeviceInfo(f)).ToList();
            }
        }
    }

    public class Property
    {
        internal Property(int id, string name, object value) { PropertyID = id; Name = name; Value = value; }

        public int PropertyID { get; private set; }

        public string Name { get; private set; }

        public object Value { get; set; }
    }

    public class Properties : IEnumerable<Property>
    {
        private readonly List<Property> list;

        internal Properties(params Property[] properties) { list = properties.ToList(); }

        internal object this[int id] { get { return list.First(p => p.PropertyID == id).Value; } }

        public IEnumerator<Property> GetEnumerator() { return list.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DeviceInfo
    {
        private readonly string glass;

        internal DeviceInfo(string glass)
        {
            this.glass = glass;
            Properties = new Properties(new Property(2, "Unique Device ID", glass), new Property(7, "Name", Path.GetFileNameWithoutExtension(glass)));
        }

        /// <summary>
        /// Every device here reports itself as a scanner, because the value is fixed; in WIA,
        /// DeviceInfo.Type gives each device's actual kind, such as a camera or a video device.
        /// </summary>
        public WiaDeviceType Type { get { return WiaDeviceType.ScannerDeviceType; } }

        public Properties Properties { get; private set; }

        public Device Connect() { return new Device(glass); }
    }

    public class Device
    {
        internal Device(string glass) { Items = new Items(new Item(glass)); }

        public Items Items { get; private set; }
    }

    /// <summary>The flatbed's one item, at index 1 as WIA counts.</summary>
    public class Items
    {
        private readonly Item flatbed;

        internal Items(Item flatbed) { this.flatbed = flatbed; }

        public Item this[int index] { get { if (index != 1) throw new ArgumentOutOfRangeException("index"); return flatbed; } }
    }

    public class Item
    {
        private readonly string glass;

        internal Item(string glass)
        {
            this.glass = glass;
            // An item in this stub has only these three properties, starting at the color intent
            // and 100 DPI; a real WIA scanner item exposes many more, such as its scan extents,
            // with defaults that its driver reports.
            Properties = new Properties(new Property(6146, "Current Intent", (int)WiaImageIntent.wiaImageIntentColorImage),
                new Property(6147, "Horizontal Resolution", 100), new Property(6148, "Vertical Resolution", 100));
        }

        public Properties Properties { get; private set; }

        /// <summary>Scans the glass at the set resolution and intent; the glass image shows the page at 100 DPI.</summary>
        public object Transfer(string FormatID)
        {
            ImageFormat format = new[] { ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Tiff }
                .First(f => f.Guid == new Guid(FormatID));
            int xDpi = Convert.ToInt32(Properties[6147]), yDpi = Convert.ToInt32(Properties[6148]);
            bool gray = (Convert.ToInt32(Properties[6146]) & (int)(WiaImageIntent.wiaImageIntentGrayscaleImage | WiaImageIntent.wiaImageIntentTextImage)) != 0;
            using (var page = Image.FromFile(glass))
            using (var scan = new Bitmap(page.Width * xDpi / 100, page.Height * yDpi / 100, PixelFormat.Format24bppRgb))
            {
                scan.SetResolution(xDpi, yDpi);
                using (var graphics = Graphics.FromImage(scan))
                using (var attributes = new ImageAttributes())
                {
                    if (gray)
                        attributes.SetColorMatrix(new ColorMatrix(new[]
                        {
                            new[] { 0.3f, 0.3f, 0.3f, 0, 0 }, new[] { 0.59f, 0.59f, 0.59f, 0, 0 }, new[] { 0.11f, 0.11f, 0.11f, 0, 0 },
                            new float[] { 0, 0, 0, 1, 0 }, new float[] { 0, 0, 0, 0, 1 }
                        }));
                    graphics.DrawImage(page, new Rectangle(0, 0, scan.Width, scan.Height), 0, 0, page.Width, page.Height, GraphicsUnit.Pixel, attributes);
                }
                var data = new MemoryStream();
                scan.Save(data, format);
                return new ImageFile(data.ToArray());
            }
        }
    }

    public class ImageFile
    {
        internal ImageFile(byte[] data) { FileData = new Vector(data); }

        public Vector FileData { get; private set; }
    }

    public class Vector
    {
        private readonly byte[] data;

        internal Vector(byte[] data) { this.data = data; }

        public object get_BinaryData() { return data; }
    }
}
