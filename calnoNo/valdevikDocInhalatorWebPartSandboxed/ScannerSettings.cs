/*
 * Groups the scan parameters (horizontal and vertical resolution, bit depth, image format name,
 * color mode name and a numeric preferred color mode) as plain get/set pairs with no validation.
 */
namespace calnoNo.valdevikDocInhalatorWebPartSandboxed
{
    /// <summary>
    /// As a struct, each assignment copies all values, so changing a copy leaves the original
    /// unchanged; an unset instance holds 0 for the numbers and null for the strings.
    /// </summary>
    public struct ScannerSettings
    {
        private int _ResParamX;

        public int ResParamX
        {
            get { return _ResParamX; }
            set { _ResParamX = value; }
        }

        private int _ResParamY;

        public int ResParamY
        {
            get { return _ResParamY; }
            set { _ResParamY = value; }
        }

        private int _BitsPerPixel;

        public int BitsPerPixel
        {
            get { return _BitsPerPixel; }
            set { _BitsPerPixel = value; }
        }

        private string _ImageFormat;

        public string ImageFormat
        {
            get { return _ImageFormat; }
            set { _ImageFormat = value; }
        }

        private string _ColorMode;

        public string ColorMode
        {
            get { return _ColorMode; }
            set { _ColorMode = value; }
        }

        /// <summary>
        /// Kept separately from the string ColorMode; no code here links the two.
        /// </summary>
        private int preferedColorMode;

        public int PreferedColorMode
        {
            get { return preferedColorMode; }
            set { preferedColorMode = value; }
        }
    }
}
