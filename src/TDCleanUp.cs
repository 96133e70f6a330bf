/*
 * Handles add-in deployment events. Install and update record the version under the current user's
 * registry key. Uninstall deregisters the stored connection and then runs TDDefaults.uninstall.
 */
using System;
using Microsoft.Win32;

namespace PriroVel
{
	public class TDCleanUp : Microsoft.VisualStudio.Tools.Applications.Deployment.IAddInPostDeploymentAction
	{
		public static void doCleanUp()
		{
			// Set before logging starts and not restored for the rest of this run.
			TDUtils.noShow = true;
			TDLogging.initLogging("Uninstalling AddIn");
		    try
		    {
		        if (TDConnectionInfo.loadInfo())
		        {
		            TDRegistration registration = TDConnectionInfo.getRegistration();
		            if (registration != null)
		            {
		                TDLogging.log("deregister");
		                registration.deregister();
		            }
		        }
		    }
		    finally
		    {
		        // Placed in finally so that defaults are removed even when loading the connection
		        // or deregistering throws.
		        TDDefaults.uninstall();
            }
        }

        void Microsoft.VisualStudio.Tools.Applications.Deployment.IAddInPostDeploymentAction.Execute(Microsoft.VisualStudio.Tools.Applications.Deployment.AddInPostDeploymentActionArgs args)
        {
            // Statuses other than install, update and uninstall do nothing.
            switch (args.InstallationStatus)
            {
                case Microsoft.VisualStudio.Tools.Applications.Deployment.AddInInstallationStatus.InitialInstall:
                case Microsoft.VisualStudio.Tools.Applications.Deployment.AddInInstallationStatus.Update:
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn"))
                        key.SetValue("Version", args.Version);
                    break;
                case Microsoft.VisualStudio.Tools.Applications.Deployment.AddInInstallationStatus.Uninstall:
                    doCleanUp();
                    break;
            }
        }
    }
}
