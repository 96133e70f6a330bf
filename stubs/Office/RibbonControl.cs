// Stand-in for the ribbon controls Office hands to ribbon callbacks: a control knows its id.
namespace OutlookStandIn
{
    public class RibbonControl : Microsoft.Office.Core.IRibbonControl
    {
        public RibbonControl(string id, object context = null)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; private set; }
        public object Context { get; private set; }
        public string Tag { get { return ""; } }
    }
}
