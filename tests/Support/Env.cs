using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Script.Serialization;
using Microsoft.VisualStudio.Tools.Applications.Deployment;
using Microsoft.Win32;
using OutlookStandIn;

namespace PriroVel.Tests
{
    /// <summary>What the tests share: the installed add-in's registry key, the server stand-in
    /// that .ci/run starts, and the add-in's connection record.</summary>
    static class Env
    {
        public const string AddInKey = "SOFTWARE\\braritor\\OutlookAddIn";
        public static readonly string ServerUrl = Environment.GetEnvironmentVariable("TD_SERVER_URL") ?? "http://127.0.0.1:8765";
        public static readonly string ServerData = Environment.GetEnvironmentVariable("TD_SERVER_DATA") ?? "/tmp/tdserver";
        public const string User = "alice@example.com";
        public const string Password = "alice-secret";
        public const string Space = "Outlook-Attachments";

        public static string Version { get { return typeof(TDAddIn).Assembly.GetName().Version.ToString(); } }

        /// <summary>The installer's first install, which the add-in's start relies on.</summary>
        public static void Install()
        {
            StandInHost.Deploy(new TDCleanUp(), AddInInstallationStatus.InitialInstall, Version);
        }

        public static string TempFile(string name, string content)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        public static TDConnectionInfo.AgentInfo Agent(string password = Password)
        {
            return new TDConnectionInfo.AgentInfo { server = ServerUrl, user = User, passwd = password, spaceName = Space };
        }

        /// <summary>The server's spaces, as the agent lists them.</summary>
        public static long SpaceId(string name = Space)
        {
            foreach (Dictionary<string, object> space in Api<object[]>("getSpaces"))
                if ((string)space["name"] == name)
                    return Convert.ToInt64(space["id"]);
            throw new InvalidOperationException("no space " + name);
        }

        /// <summary>A direct call of the server stand-in's agent API, as user.</summary>
        public static T Api<T>(string call)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(User + ":" + Password)));
                return new JavaScriptSerializer().Deserialize<T>(client.DownloadString(ServerUrl + "/api/" + call));
            }
        }

        /// <summary>Sets the add-in's shared connection record, as a stored and tested one would be.</summary>
        public static TDConnectionInfo.AgentInfo UseConnection(TDConnectionInfo.AgentInfo info)
        {
            typeof(TDConnectionInfo).GetField("tdAgentInfo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, info);
            return info;
        }

        /// <summary>A stored, tested connection to the attachment space.</summary>
        public static TDConnectionInfo.AgentInfo Connect()
        {
            TDConnectionInfo.AgentInfo info = Agent();
            info.spaceId = SpaceId();
            return UseConnection(info);
        }

        /// <summary>The file of that name in the space's top folder, as the server lists it; null when none.</summary>
        public static Dictionary<string, object> OnServer(string name)
        {
            foreach (Dictionary<string, object> file in Api<Dictionary<string, object>[]>("getFullFolderContent?trashed=False&spaceId=" + SpaceId() + "&filePath=%2F"))
                if ((string)file["name"] == name)
                    return file;
            return null;
        }

        /// <summary>No registration stored or cached: the record is shared by every connection, and a
        /// loading add-in with one stored starts its connection test in the background.</summary>
        public static void ForgetRegistration()
        {
            typeof(TDRegistration).GetField("regInfo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            using (RegistryKey key = AddInRegistry())
                key.DeleteValue("RegistrationInfo", false);
        }

        /// <summary>Runs action with the native library pointed at a port where no local client
        /// answers, then points it back at the server stand-in.</summary>
        public static void WithoutLocalClient(Action action)
        {
            string server = Environment.GetEnvironmentVariable("OUTLOOKLIB_SERVER");
            Environment.SetEnvironmentVariable("OUTLOOKLIB_SERVER", "127.0.0.1:1");
            TDOutlookLib.reloadLib();
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("OUTLOOKLIB_SERVER", server);
                TDOutlookLib.reloadLib();
            }
        }

        public static RegistryKey AddInRegistry()
        {
            return Registry.CurrentUser.CreateSubKey(AddInKey);
        }
    }
}
