using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace valdevikImage2Pdf
{
    /// <summary>
    /// Wandelt ein gescanntes Bild in ein PDF-Dokument um.
    /// </summary>
    public class Image2Pdf
    {
        /// <summary>
        /// erstellt ein PDF mit einer Seite in der Größe des Bildes
        /// </summary>
        /// <param name="image">das Bild als Byte-Array (z.B. TIFF)</param>
        /// <returns>das PDF als Byte-Array</returns>
        public byte[] CreatePdf(byte[] image)
        {
            // PDFsharp reads no TIFF, so the image goes through System.Drawing as PNG
            MemoryStream png = new MemoryStream();
            using (System.Drawing.Image input = System.Drawing.Image.FromStream(new MemoryStream(image)))
                input.Save(png, ImageFormat.Png);
            png.Position = 0;

            using (PdfDocument document = new PdfDocument())
            using (XImage xImage = XImage.FromStream(png))
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(xImage.PointWidth);
                page.Height = XUnit.FromPoint(xImage.PointHeight);
                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                    graphics.DrawImage(xImage, 0, 0, xImage.PointWidth, xImage.PointHeight);

                MemoryStream pdf = new MemoryStream();
                document.Save(pdf, false);
                return pdf.ToArray();
            }
        }
    }
}
