/*
 * Serializable argument objects carry inputs and results between callers and the scanner proxy
 * operations. ScannerArgs holds the scan settings and the image bytes, and ScannerEnumArgs holds
 * the device names.
 */
using System;

using Microsoft.SharePoint.UserCode;
using System.Collections;

namespace jalnoDex.Proxy
{
    [Serializable]
    public class ScannerArgs : SPProxyOperationArgs
    {
        /// <summary>
        /// The constructor leaves this null, and ScanOperation fills it with the scanned image.
        /// </summary>
        public byte[] ImageContent { get; set; }
        public string ImageFormat { get; set; }
        public string ScannerName { get; set; }
        public int ScanResolution { get; set; }
        public string PreferredColorFormat { get; set; }

        public ScannerArgs(string imageFormat, string scannerName, int scanResolution, string preferredColorFormat)
        {
            this.ImageFormat = imageFormat;
            this.ScannerName = scannerName;
            this.ScanResolution = scanResolution;
            this.PreferredColorFormat = preferredColorFormat;
        }
    }



    [Serializable]
    public class ScannerEnumArgs : SPProxyOperationArgs
    {
        public ArrayList DeviceNames { get; set; }
    }
}
