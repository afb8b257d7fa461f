/*
 * Lists the WIA scanners attached to the machine as a SharePoint sandbox proxy operation. Execute
 * stores the names from EnumerateDevices on the arguments object and returns that same list as the
 * operation's result.
 */
using System;
using WIA;
using System.Collections;
using Microsoft.SharePoint.UserCode;

namespace jalnoDex.Proxy
{
    public class EnumerateScanners : SPProxyOperation
    {
        public override object Execute(SPProxyOperationArgs args)
        {
            if (args != null)
            {
                ScannerEnumArgs scannerArgs = args as ScannerEnumArgs;
                scannerArgs.DeviceNames = EnumerateDevices();
                return scannerArgs.DeviceNames;
            }

            return null;
        }

        public ArrayList EnumerateDevices()
        {
            DeviceManager deviceMgr = new DeviceManagerClass();

            ArrayList devices = new ArrayList();

            // WIA reports every kind of device, so only scanner-type entries are kept. Each one
            // adds the value of its "Name" property, and a scanner without that property adds
            // nothing.
            foreach (DeviceInfo info in deviceMgr.DeviceInfos)
            {
                if (info.Type == WiaDeviceType.ScannerDeviceType)
                {
                    foreach (Property prp in info.Properties)
                    {
                        if (prp.Name == "Name")
                            devices.Add(prp.Value.ToString());
                    }
                }
            }
            return devices;
        }
    }
}
