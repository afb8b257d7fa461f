/*
 * Registers two proxy operation types with the local user code service when the feature is
 * activated, and removes the same two when it is deactivating. Both handlers do nothing when no
 * local service is found. Each add or remove is followed by Update, which saves the modified
 * service object.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.UserCode;

namespace DeploymentProject.Features.Feature1
{
    /// <summary>
    /// This class handles events raised during feature activation and deactivation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("fcf0bd54-7f0c-43ac-aa51-07c290527b5d")]
    public class Feature1EventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPUserCodeService userCodeService = SPUserCodeService.Local;

            if (userCodeService != null)
            {
                // Raises the worker process execution timeout before the operations are added;
                // deactivation leaves this value as it is.
                userCodeService.WorkerProcessExecutionTimeout = 360000;

                // The first argument is the assembly's full name and the second the type in it;
                // FeatureDeactivating builds identical strings, so both places must change
                // together.
                SPProxyOperationType operation1 = new SPProxyOperationType("syviLio, Version=1.0.0.0, Culture=neutral, PublicKeyToken=0444acbbd0e19b4f", "jalnoDex.Proxy.ScanOperation");
                userCodeService.ProxyOperationTypes.Add(operation1);
                // Saving after each add keeps the first registration even if the second fails.
                userCodeService.Update();

                SPProxyOperationType operation2 = new SPProxyOperationType("syviLio, Version=1.0.0.0, Culture=neutral, PublicKeyToken=0444acbbd0e19b4f", "jalnoDex.Proxy.EnumerateScanners");
                userCodeService.ProxyOperationTypes.Add(operation2);
                userCodeService.Update();
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPUserCodeService userCodeService = SPUserCodeService.Local;

            if (userCodeService != null)
            {
                SPProxyOperationType operation1 = new SPProxyOperationType("syviLio, Version=1.0.0.0, Culture=neutral, PublicKeyToken=0444acbbd0e19b4f", "jalnoDex.Proxy.ScanOperation");
                // Uses the same strings as FeatureActivated so that the entry added there is the
                // one removed.
                userCodeService.ProxyOperationTypes.Remove(operation1);
                userCodeService.Update();

                SPProxyOperationType operation2 = new SPProxyOperationType("syviLio, Version=1.0.0.0, Culture=neutral, PublicKeyToken=0444acbbd0e19b4f", "jalnoDex.Proxy.EnumerateScanners");
                userCodeService.ProxyOperationTypes.Remove(operation2);
                userCodeService.Update();
            }
        }
    }
}
