/*
 * Drives the web part through the example page with Browser. The constructor writes two identical
 * glass images once under the shared root and points WIA_SCANNER_FOLDER at them for every test.
 * The first click posts "Select Scanner" to list scanners and libraries, and the next posts "Scan
 * Image" to store a scan in the chosen library folder on disk. Parallel runs are disabled for the
 * assembly because all tests share the process's environment variables, the static host and the
 * site folders.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scanning.Tests
{
    /// <summary>The web part as a user works it in the example page.</summary>
    public class WebPartTests
    {
        /// <summary>
        /// Under Browser.Root, so the folder is new for each test process.
        /// </summary>
        private static readonly string Scanners = Path.Combine(Browser.Root, "scanners");

        public WebPartTests()
        {
            // xUnit builds a new instance for each test, so the check keeps the images from being
            // written twice. The variable is reset every time because one test points it at a
            // missing folder.
            if (!Directory.Exists(Scanners))
            {
                Directory.CreateDirectory(Scanners);
                // what lies on the glass: a page of 200 x 100 pixels at 100 DPI
                using (var page = new Bitmap(200, 100))
                {
                    using (var graphics = Graphics.FromImage(page))
                        graphics.Clear(Color.FromArgb(200, 40, 40));
                    // The file name without its extension becomes the scanner's name, and names
                    // are listed in ordinal order, so A comes before B.
                    page.Save(Path.Combine(Scanners, "Flatbed A.png"), ImageFormat.Png);
                    page.Save(Path.Combine(Scanners, "Flatbed B.png"), ImageFormat.Png);
                }
            }
            Environment.SetEnvironmentVariable("WIA_SCANNER_FOLDER", Scanners);
        }

        /// <summary>
        /// Mirrors the layout that Browser gives SP_SITE_FOLDER: one subfolder per library title.
        /// </summary>
        private static string Library(string title, string file) { return Path.Combine(Browser.Root, "site", title, file); }

        [Fact]
        public void SelectScannerListsScannersAndDocumentLibraries()
        {
            var page = Browser.Open().ClickScanButton();

            Assert.Equal(new[] { "Flatbed A", "Flatbed B" }, page.Options("DropDownList1"));
            // Style Library exists on disk but is not offered.
            Assert.Equal(new[] { "Scans", "Shared Documents" }, page.Options("ListDropdown"));
            Assert.Equal("Scan Image", page.Attribute("ScanButton", "value"));
            Assert.Equal("Found 2 Scanners.", page.Text("StatusLabel"));
        }

        [Fact]
        public void SelectScannerWithoutScannersSaysSoAndHidesTheLists()
        {
            // This folder is never created, so the stub finds no devices.
            Environment.SetEnvironmentVariable("WIA_SCANNER_FOLDER", Path.Combine(Browser.Root, "no-scanners"));

            var page = Browser.Open().ClickScanButton();

            Assert.Equal("No Scanners could be found. Please check your configurations", page.Text("StatusLabel"));
            // A null name means that neither list was rendered.
            Assert.Null(page.Attribute("DropDownList1", "name"));
            Assert.Null(page.Attribute("ListDropdown", "name"));
            Assert.Equal("Select Scanner", page.Attribute("ScanButton", "value"));
        }

        [Fact]
        public void ScanImageStoresThePngInTheChosenLibrary()
        {
            var page = Browser.Open().ClickScanButton()
                .Set("DropDownList1", "Flatbed B").Set("ListDropdown", "Scans").Set("txtFileName", "Invoice: May?")
                .Set("txtDPI", "150").Set("DropDownColorMode", "color").Set("DropDownImageType", ".png")
                .ClickScanButton();

            // ':' and '?' in "Invoice: May?" each become '_'.
            Assert.Equal("Image saved to Scans list with filename Invoice_ May_", page.Text("StatusLabel"));
            // No other test here stores into Scans, so this scan gets ID 1 and the next one gets
            // ID 2.
            Assert.Equal("javascript: ShowDialog('http://localhost/Scans/Forms/EditForm.aspx?ID=1')", page.Attribute("editdocumentlink", "href"));
            using (var scan = new Bitmap(Library("Scans", "Invoice_ May_.png")))
            {
                // The 200 × 100 glass image at 100 DPI, scanned at 150 DPI: 200 × 150 / 100 = 300
                // and 100 × 150 / 100 = 150. The color intent keeps the pixel unchanged.
                Assert.Equal(new Size(300, 150), scan.Size);
                Assert.Equal(Color.FromArgb(200, 40, 40), scan.GetPixel(10, 10));
            }

            // a DPI that is no number scans at 75
            page.Set("txtFileName", "second").Set("txtDPI", "abc").Set("DropDownColorMode", "grayscale").ClickScanButton();

            Assert.Equal("javascript: ShowDialog('http://localhost/Scans/Forms/EditForm.aspx?ID=2')", page.Attribute("editdocumentlink", "href"));
            using (var scan = new Bitmap(Library("Scans", "second.png")))
            {
                // At 75 DPI: 200 × 75 / 100 = 150 and 100 × 75 / 100 = 75. The scanner and library
                // stay selected because the previous response rendered them again.
                Assert.Equal(new Size(150, 75), scan.Size);
                Color pixel = scan.GetPixel(10, 10);
                // The grayscale intent makes the stub apply its gray matrix, which gives equal R,
                // G and B.
                Assert.True(pixel.R == pixel.G && pixel.G == pixel.B, "gray scan");
            }
        }

        [Fact]
        public void ScanImageAsPdfStoresAPdfHoldingTheScan()
        {
            var page = Browser.Open().ClickScanButton()
                .Set("DropDownList1", "Flatbed A").Set("ListDropdown", "Shared Documents").Set("txtFileName", "contract")
                .Set("txtDPI", "").Set("DropDownImageType", ".pdf")
                .ClickScanButton();

            Assert.Equal("Image saved to Shared Documents list with filename contract", page.Text("StatusLabel"));
            // Only the prefix is checked, so the item ID may be any number.
            Assert.StartsWith("javascript: ShowDialog('http://localhost/Shared%20Documents/Forms/EditForm.aspx?ID=", page.Attribute("editdocumentlink", "href"));
            string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(Library("Shared Documents", "contract.pdf")));
            Assert.StartsWith("%PDF", pdf);
            Assert.Matches(new Regex(@"/Subtype\s*/Image"), pdf);
            // An empty DPI also gives 150 × 75, the same size as a scan at 75 DPI.
            Assert.Matches(new Regex(@"/Width\s*150\b"), pdf);
            Assert.Matches(new Regex(@"/Height\s*75\b"), pdf);
        }

        [Fact]
        public void ProxyOperationsRunOnlyWhileTheFeatureIsActive()
        {
            Browser page = Browser.Open();
            // With the feature deactivated, the stub's SPUtility refuses the proxy operation, and
            // its "not registered" message, which names the type, reaches the status label.
            Browser.Feature(false);
            try
            {
                page.ClickScanButton();

                Assert.Contains("jalnoDex.Proxy.EnumerateScanners", page.Text("StatusLabel"));
                Assert.Contains("not registered", page.Text("StatusLabel"));
                Assert.Equal("Select Scanner", page.Attribute("ScanButton", "value"));
            }
            finally
            {
                // Reactivated in finally because the host is shared, so every later test needs the
                // proxy operations registered again.
                Browser.Feature(true);
            }

            // The same page object scans successfully once the feature is active again.
            Assert.Equal("Found 2 Scanners.", page.ClickScanButton().Text("StatusLabel"));
        }
    }
}
