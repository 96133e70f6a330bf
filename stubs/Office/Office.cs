// Stand-in for Microsoft.Office.Core (office.dll, the Office shared object model), which no
// package registry serves: the ribbon interfaces Office calls the add-in through, and the
// language settings the add-in reads.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3 }

    [ComVisible(true)]
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public interface LanguageSettings
    {
        int this[MsoAppLanguageID Id] { get; }
    }
}
