namespace synoVik
{
    public class valdevikWIAFlatbedScan
    {
        string DeviceID;
        
        string FileExtension;
        string ImageFormat;


        public valdevikWIAFlatbedScan() { }

        /// <summary>
        /// Maps the chosen mode to a WIA image intent value. Matching is case-sensitive, so "Text"
        /// is not "text".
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

            // Null or unrecognised choices fall back to the colour intent rather than failing.
            return (int)WIA.WiaImageIntent.wiaImageIntentColorImage;
        }

        /// <summary>
        /// Returns the first property whose ID matches, or null when none matches, so callers must
        /// check.
        /// </summary>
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
    // Valid values of a WIA_DPS_DOCUMENT_HANDLING_SELECT
    class WIA_DPS_DOCUMENT_HANDLING_SELECT
    {
        /// <summary>
        /// Flag values, so feeder and flatbed can be combined with bitwise OR.
        /// </summary>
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
        /// Offset from the WIA error base: 0x80210000 + 3 gives 0x80210003.
        /// </summary>
        public const uint WIA_ERROR_PAPER_EMPTY = (BASE_VAL_WIA_ERROR + 3);
    }
}
