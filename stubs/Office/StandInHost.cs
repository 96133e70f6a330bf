// Stand-in for the VSTO runtime's part of Outlook: it loads an add-in class the way the runtime
// does (factory, service provider, Initialize, data bindings, FinishInitialization so Startup
// runs), hands it the host's Application, asks it for its ribbon, and unloads it. It also does
// the installer's part (the post-deployment action), and gives Mono's registry the MachineGuid
// Windows keeps.
using System;
using System.IO;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Deployment;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Win32;

namespace OutlookStandIn
{
    public class StandInHost : Microsoft.Office.Tools.Outlook.Factory, IServiceProvider
    {
        private readonly StandInApplication application;

        public StandInHost(StandInApplication application)
        {
            this.application = application;
        }

        public IEntryPoint AddIn { get; private set; }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(object hostItem, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            return new CustomTaskPaneCollection();
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Microsoft.Office.Interop.Outlook.Application) ? application : null;
        }

        /// <summary>Creates and starts the add-in; returns its ribbon object.</summary>
        public Microsoft.Office.Core.IRibbonExtensibility Load(Type addInType)
        {
            AddIn = (IEntryPoint)Activator.CreateInstance(addInType, (Microsoft.Office.Tools.Outlook.Factory)this, (IServiceProvider)this);
            AddIn.Initialize();
            AddIn.InitializeDataBindings();
            AddIn.FinishInitialization();
            return AddIn.GetRibbonExtensibilityObject();
        }

        public void Unload()
        {
            AddIn.OnShutdown();
        }

        /// <summary>The installer's call of the add-in's post-deployment action.</summary>
        public static void Deploy(IAddInPostDeploymentAction action, AddInInstallationStatus status, string version)
        {
            action.Execute(new AddInPostDeploymentActionArgs(status, version));
        }

        /// <summary>
        /// Windows keeps the machine's identity as HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid;
        /// Mono's registry lacks it, so it is written from /etc/machine-id when absent.
        /// </summary>
        public static void EnsureMachineGuid()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                if (key.GetValue("MachineGuid") == null)
                    key.SetValue("MachineGuid", new Guid(File.ReadAllText("/etc/machine-id").Trim()).ToString());
            }
        }
    }
}
