/*
 * Scans one image as a sandbox proxy operation. The arguments' scanner name, resolution, image
 * format and color format are passed to the scan class, and the resulting bytes are stored on the
 * arguments and returned.
 */
using System.Web;
using System.Security.Permissions;
using System.Security.AccessControl;

using Microsoft.SharePoint;

using Microsoft.SharePoint.UserCode;

namespace jalnoDex.Proxy
{
    public class ScanOperation : SPProxyOperation
    {
        public override object Execute(SPProxyOperationArgs args)
        {
            if (args != null)
            {
                ScannerArgs scannerArgs = args as ScannerArgs;

                synoVik.valdevikWIAFlatbedScan scan = new synoVik.valdevikWIAFlatbedScan();
                scannerArgs.ImageContent = scan.ScanToSharePoint(scannerArgs.ScannerName, scannerArgs.ScanResolution, scannerArgs.ImageFormat, scannerArgs.PreferredColorFormat);

                return scannerArgs.ImageContent;
            }

            // When args is null, no scan runs and the result is null.
            return null;
        }
    }

}
