// Stand-in for the Visual Studio Tools for Office runtime (Microsoft.Office.Tools,
// Microsoft.Office.Tools.Outlook, Microsoft.VisualStudio.Tools.Applications.Runtime and
// .Deployment), which no package registry serves. It holds the members the add-in's generated
// code and TDCleanUp use, and the entry point a host calls to load an add-in.
using System;
using System.ComponentModel;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }

    /// <summary>The calls a host makes, in this order, to load an add-in and to unload it.</summary>
    public interface IEntryPoint
    {
        void Initialize();
        void InitializeDataBindings();
        void FinishInitialization();
        void OnShutdown();
        Microsoft.Office.Core.IRibbonExtensibility GetRibbonExtensibilityObject();
    }

    /// <summary>The document cache of a host item; an add-in without cached data gets none.</summary>
    public interface ICachedDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Deployment
{
    public enum AddInInstallationStatus { InitialInstall, Update, Uninstall, Rollback }

    public class AddInPostDeploymentActionArgs
    {
        public AddInPostDeploymentActionArgs(AddInInstallationStatus status, string version)
        {
            InstallationStatus = status;
            Version = version;
        }
        public AddInInstallationStatus InstallationStatus { get; private set; }
        public string Version { get; private set; }
    }

    public interface IAddInPostDeploymentAction
    {
        void Execute(AddInPostDeploymentActionArgs args);
    }
}

namespace Microsoft.Office.Tools
{
    public sealed class CustomTaskPaneCollection : IDisposable, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        public void Dispose() { }
    }

    public interface Factory
    {
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(object hostItem, object hostItemProvider, string primaryCookie, string identifier, object containerComponent);
    }

    public abstract class AddInBase : Component, ISupportInitialize, Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint
    {
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataHost DataHost
        {
            get { return serviceProvider.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataHost)) as Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataHost; }
        }

        /// <summary>The host's object of the given type, from the service provider the host gave.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() { }
        protected virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }
        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject() { return null; }

        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.Initialize() { Initialize(); }
        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.InitializeDataBindings() { InitializeDataBindings(); }
        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.FinishInitialization() { FinishInitialization(); }
        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.OnShutdown() { OnShutdown(); }
        Microsoft.Office.Core.IRibbonExtensibility Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.GetRibbonExtensibilityObject() { return CreateRibbonExtensibilityObject(); }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Microsoft.Office.Tools.Factory { }

    public abstract class OutlookAddInBase : Microsoft.Office.Tools.AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier) { }
    }
}

namespace PriroVel
{
    /// <summary>
    /// Mono's Marshal.ReleaseComObject throws for any object that is not a COM wrapper, and the
    /// stand-in's host objects are plain managed objects; the add-in's unqualified Marshal calls in
    /// its own namespace land here, where releasing does nothing and Copy is the runtime's.
    /// </summary>
    public static class Marshal
    {
        public static int ReleaseComObject(object o) { return 0; }

        public static void Copy(IntPtr source, byte[] destination, int startIndex, int length)
        {
            System.Runtime.InteropServices.Marshal.Copy(source, destination, startIndex, length);
        }
    }
}
