using System;
using System.IO;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using syviLio;

namespace calnoNo
{
    /// <summary>
    /// Stellt die Bitmap in Konvertierungsformaten bereit.
    /// </summary>
    public class BitmapConversions
    {
        /// <summary>
        /// erstellt eine Kopie des Bildes im Format 16bpp
        /// </summary>
        /// <param name="img">das Bild</param>
        /// <returns>Kopie im Format 16bpp</returns>
        public Bitmap ConvertTo16bpp(System.Drawing.Image img)
        {
            // Format16bppRgb555 keeps 5 bits per channel, so 32 levels each; for example a red
            // value of 200 comes out near 200 rounded down to a multiple of 8.
            var bitmap = new Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
            using (var gr = Graphics.FromImage(bitmap))
                gr.DrawImage(img, new System.Drawing.Rectangle(0, 0, img.Width, img.Height));
            return bitmap;
        }

        /// <summary>
        /// Konvertiert das Image Objekt in ein Byte-Array
        /// </summary>
        /// <param name="Bild">das Image-Objekt</param>
        /// <param name="Bildformat">das Speicher-Format des Byte-Arrays</param>
        /// <returns></returns>
        public byte[] ImageToByteArray(System.Drawing.Image Bild, System.Drawing.Imaging.ImageFormat Bildformat)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            Bild.Save(ms, Bildformat);
            // MemoryStream.Flush does nothing; ToArray returns all bytes written no matter where
            // the stream position is.
            ms.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// konvertiert ein Byte-Array in ein Bild
        /// </summary>
        /// <param name="imageData">das Bild als Byte-Array</param>
        /// <returns>das Bild als Image-Objekt</returns>
        public System.Drawing.Image ByteArrayToImage(byte[] imageData)
        {
            MemoryStream ms = new MemoryStream(imageData);
            // GDI+ needs the stream open for the lifetime of the image, so ms is neither closed
            // nor disposed.
            return System.Drawing.Image.FromStream(ms);
        }

        /// <summary>
        /// konvertiert ein Farbbild in ein Graustufenbild
        /// </summary>
        /// <param name="source">das zu konvertierende Farbbild</param>
        /// <returns>das konvertierte Graustufenbild</returns>
        public Bitmap ConvertToGrayscale(Bitmap source)
        {
            Bitmap bm = new System.Drawing.Bitmap(source.Width, source.Height);

            // GetPixel and SetPixel are slow, one call per pixel, which counts for large scans.
            for (int y = 0; y < bm.Height; y++)
            {
                for (int x = 0; x < bm.Width; x++)
                {
                    Color c = source.GetPixel(x, y);
                    // Weighted luminance where the weights add up to 1.0, so avg stays within
                    // 0..255; for example, pure green (0,255,0) gives 150.
                    int avg = (int)(c.R * 0.3 + c.G * 0.59 + c.B * 0.11);
                    // Alpha is fixed at 255, so any transparency in the source is lost.
                    bm.SetPixel(x, y, Color.FromArgb(avg, avg, avg));
                }
            }

            return bm;
        }


    }
}
