// The host's part, and no more: the stand-in Outlook loads the real add-in as the VSTO runtime
// does and shows its windows. With install, update or uninstall it does the installer's part.
//   mono OutlookExample.exe [install|update|uninstall] | [user address] [sent mail folder]
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualStudio.Tools.Applications.Deployment;
using OutlookStandIn;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string version = typeof(PriroVel.TDAddIn).Assembly.GetName().Version.ToString();
        string command = args.Length > 0 ? args[0] : "";
        if (command == "install" || command == "update" || command == "uninstall")
        {
            AddInInstallationStatus status = command == "install" ? AddInInstallationStatus.InitialInstall
                : command == "update" ? AddInInstallationStatus.Update : AddInInstallationStatus.Uninstall;
            StandInHost.Deploy(new PriroVel.TDCleanUp(), status, version);
            Console.WriteLine(command + " done: " + version);
            return;
        }

        StandInHost.EnsureMachineGuid();
        string user = args.Length > 0 ? args[0] : "alice@example.com";
        string sent = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "outlook-sent");
        StandInApplication outlook = new StandInApplication(user, sent);
        StandInHost host = new StandInHost(outlook);
        Microsoft.Office.Core.IRibbonExtensibility ribbon = host.Load(typeof(PriroVel.TDAddIn));
        Application.ThreadException += (sender, e) => Console.Error.WriteLine(e.Exception);
        Application.Run(new ExplorerWindow(outlook, ribbon));
        host.Unload();
    }
}
