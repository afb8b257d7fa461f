/*
 * Checks, without a page or a scanner, the helper calls that scanning uses: grayscale conversion
 * and image byte round trips, string-to-byte serialization, the digit test, the mapping of a color
 * mode name to an intent number, and SharePoint file name cleanup.
 */
using System.Drawing;
using System.Drawing.Imaging;
using calnoNo;
using calnoNo.valdevikDocInhalatorWebPartSandboxed;
using syviLio;
using synoVik;
using Xunit;

namespace Scanning.Tests
{
    /// <summary>The library calls that scanning rests on.</summary>
    public class LibraryTests
    {
        [Fact]
        public void BitmapConversions()
        {
            var conversions = new BitmapConversions();
            using (var source = new Bitmap(2, 1))
            {
                source.SetPixel(0, 0, Color.FromArgb(0, 255, 0));
                source.SetPixel(1, 0, Color.FromArgb(200, 100, 50));

                Bitmap gray = conversions.ConvertToGrayscale(source);
                // Both pixels agree with weights 0.3, 0.59 and 0.11: 0.59 × 255 = 150.45 gives
                // 150, and 0.3 × 200 + 0.59 × 100 + 0.11 × 50 = 124.5 gives 124.
                Assert.Equal(Color.FromArgb(150, 150, 150), gray.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(124, 124, 124), gray.GetPixel(1, 0));

                byte[] png = conversions.ImageToByteArray(source, ImageFormat.Png);
                Image back = conversions.ByteArrayToImage(png);
                Assert.Equal(ImageFormat.Png, back.RawFormat);
                // PNG is lossless, so the pixel comes back exactly as it was set.
                Assert.Equal(Color.FromArgb(200, 100, 50), ((Bitmap)back).GetPixel(1, 0));
            }
        }

        [Fact]
        public void SerializationUtilitiesTurnNonAsciiIntoQuestionMarks()
        {
            // ü and ß each become one '?', so the string keeps its length of five characters.
            Assert.Equal("Gr??e", SerializationUtilities.ByteArrayToString(SerializationUtilities.StringToByteArray("Grüße")));
        }

        [Fact]
        public void IsNumericTakesAsciiDigitsOnly()
        {
            Assert.True("4800".IsNumeric());
            Assert.False("".IsNumeric());
            // A sign, a decimal point and a leading space are all rejected, and so is the empty
            // string.
            Assert.False("-5".IsNumeric());
            Assert.False("1.5".IsNumeric());
            Assert.False(" 12".IsNumeric());
        }

        [Fact]
        public void GetColorModeIsCaseSensitiveAndFallsBackToColor()
        {
            // The results match the stub's WiaImageIntent values: text 4, grayscale 2, color 1.
            // "Text" and null both fall back to 1.
            Assert.Equal(4, valdevikWIAFlatbedScan.GetColorMode("text"));
            Assert.Equal(2, valdevikWIAFlatbedScan.GetColorMode("grayscale"));
            Assert.Equal(1, valdevikWIAFlatbedScan.GetColorMode("Text"));
            Assert.Equal(1, valdevikWIAFlatbedScan.GetColorMode(null));
        }

        [Fact]
        public void FileNamesAreMadeValidForSharePoint()
        {
            var helpers = new FileSystemHelpers();
            // Each of ~ # % & * { | becomes '_'.
            Assert.Equal("a_b_c_d_e_f_g_h", helpers.ConvertToValidSharePointFileName("a~b#c%d&e*f{g|h"));
            // Leading and trailing spaces and dots are trimmed, and ".." collapses to ".".
            Assert.Equal("scan.page", helpers.ConvertToValidSharePointFileName(" .scan..page. "));
            // A name made only of dots becomes "_", and 200 characters are cut to 128.
            Assert.Equal("_", helpers.ConvertToValidSharePointFileName("..."));
            Assert.Equal(128, helpers.ConvertToValidSharePointFileName(new string('x', 200)).Length);
        }
    }
}
