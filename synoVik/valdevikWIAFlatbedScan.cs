/*
 * Scans one page from a named WIA scanner and returns the encoded image bytes. ScanToSharePoint
 * finds the device by its Name property and takes the device's first item. It then sets intent and
 * both resolutions through SetProp, which uses FindProp to locate each property by ID, and
 * transfers the image. GetColorMode maps a text choice to a WIA intent value. The remaining
 * classes hold numeric WIA property IDs, document-handling values and an error code.
 */
namespace synoVik
{
    public class valdevikWIAFlatbedScan
    {
        string DeviceID;
        
        string FileExtension;
        string ImageFormat;


        public valdevikWIAFlatbedScan() { }

        /// <summary>
        /// Matching is case-sensitive and anything else, including null, falls back to color; for
        /// example "Text" yields the color intent, not the text intent.
        /// </summary>
        public static int GetColorMode(string colorModeChoosen)
        {
            switch (colorModeChoosen)
            {
                case "text":
                    return (int)WIA.WiaImageIntent.wiaImageIntentTextImage;

                case "color":
                    return (int)WIA.WiaImageIntent.wiaImageIntentColorImage;

                case "grayscale":
                    return (int)WIA.WiaImageIntent.wiaImageIntentGrayscaleImage;
            }

            return (int)WIA.WiaImageIntent.wiaImageIntentColorImage;
        }

        /// <summary>
        /// Scannt vom Flachbett des Scanners mit diesem Namen und liefert das Bild im WIA-Format imageFormat
        /// </summary>
        public byte[] ScanToSharePoint(string scannerName, int resolution, string imageFormat, string colorFormat)
        {
            WIA.DeviceManager deviceMgr = new WIA.DeviceManagerClass();
            WIA.Device device = null;

            // The loops do not stop at a match, so each matching device is connected and the last
            // one listed is kept.
            foreach (WIA.DeviceInfo info in deviceMgr.DeviceInfos)
            {
                foreach (WIA.Property prop in info.Properties)
                {
                    if (prop.Name == "Name" && prop.Value.ToString() == scannerName)
                        device = info.Connect();
                }
            }
            if (device == null)
                throw new System.ArgumentException("Scanner " + scannerName + " could not be found.");

            // WIA collections are 1-based, so this is the device's first item.
            WIA.Item item = device.Items[1];
            SetProp(item.Properties, WIA_PROPERTIES.WIA_IPS_CUR_INTENT, GetColorMode(colorFormat));
            SetProp(item.Properties, WIA_PROPERTIES.WIA_IPS_XRES, resolution);
            SetProp(item.Properties, WIA_PROPERTIES.WIA_IPS_YRES, resolution);

            // imageFormat is passed straight to Transfer as the WIA format identifier.
            WIA.ImageFile image = (WIA.ImageFile)item.Transfer(imageFormat);
            return (byte[])image.FileData.get_BinaryData();
        }

        void SetProp(WIA.Properties properties, int propId, object value)
        {
            WIA.Property prop = FindProp(properties, propId);
            // A property the item lacks is skipped without error, so the scan goes on with that
            // property's current value.
            if (prop != null)
                prop.Value = value;
        }

        WIA.Property FindProp(WIA.Properties properties, int propId)
        {
            foreach (WIA.Property prop in properties)
            {
                if (prop.PropertyID == propId)
                {
                    return prop;
                }
            }

            return null;
        }
    }
    // IDs of the item properties a scan sets
    class WIA_PROPERTIES
    {
        public const int WIA_IPS_CUR_INTENT = 6146;
        public const int WIA_IPS_XRES = 6147;
        public const int WIA_IPS_YRES = 6148;
    }

    // Valid values of a WIA_DPS_DOCUMENT_HANDLING_SELECT
    class WIA_DPS_DOCUMENT_HANDLING_SELECT
    {
        public const uint FEEDER = 0x00000001;
        public const uint FLATBED = 0x00000002;
    }

    // Valid values of a WIA_DPS_DOCUMENT_HANDLING_STATUS
    class WIA_DPS_DOCUMENT_HANDLING_STATUS
    {
        public const uint FEED_READY = 0x00000001;
    }

    // Errors that may be returned by a WIA device
    class WIA_ERRORS
    {
        public const uint BASE_VAL_WIA_ERROR = (0x80210000);
        /// <summary>
        /// Works out to 0x80210003.
        /// </summary>
        public const uint WIA_ERROR_PAPER_EMPTY = (BASE_VAL_WIA_ERROR + 3);
    }
}
