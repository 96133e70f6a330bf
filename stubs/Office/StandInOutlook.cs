// Stand-in for Outlook's object model at run time: plain managed classes that implement the
// interop interfaces of Outlook.cs, keep what the add-in sets, and raise Outlook's events in
// Outlook's order. The windows in OutlookWindows.cs drive them as a person drives Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class StandInApplication : Application, Microsoft.Office.Core.LanguageSettings
    {
        private readonly StandInInspectors inspectors = new StandInInspectors();

        public StandInApplication(string userAddress, string sentFolder)
        {
            Session = new StandInNameSpace(userAddress);
            SentFolder = sentFolder;
            Explorer = new StandInExplorer(this);
        }

        /// <summary>Where sent mail is written, one folder a mail.</summary>
        public string SentFolder { get; set; }
        public StandInExplorer Explorer { get; private set; }
        public StandInInspector CurrentInspector { get; set; }

        /// <summary>
        /// The version is fixed, whatever is running, whereas Outlook reports its own build.
        /// </summary>
        public string Version { get { return "16.0.0.0"; } }
        public Microsoft.Office.Core.LanguageSettings LanguageSettings { get { return this; } }
        public NameSpace Session { get; private set; }
        public Inspectors Inspectors { get { return inspectors; } }
        public Inspector ActiveInspector() { return CurrentInspector; }
        public Explorer ActiveExplorer() { return Explorer; }
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        /// <summary>
        /// Every language id reads as 1033, whereas Outlook returns the install, interface or help
        /// language set on the machine.
        /// </summary>
        int Microsoft.Office.Core.LanguageSettings.this[Microsoft.Office.Core.MsoAppLanguageID Id] { get { return 1033; } }

        public StandInMailItem CreateMailItem()
        {
            return new StandInMailItem(this);
        }

        /// <summary>Opens a compose window's inspector for the item, as Outlook does on New Mail.</summary>
        public StandInInspector OpenInspector(StandInMailItem item)
        {
            StandInInspector inspector = new StandInInspector(this, item);
            CurrentInspector = inspector;
            inspectors.Open(inspector);
            return inspector;
        }

        internal bool RaiseItemSend(object item)
        {
            bool cancel = false;
            if (ItemSend != null)
                ItemSend(item, ref cancel);
            return cancel;
        }
    }

    public class StandInNameSpace : NameSpace, Recipient, AddressEntry
    {
        private readonly string address;
        public StandInNameSpace(string address) { this.address = address; }
        public Recipient CurrentUser { get { return this; } }
        public AddressEntry AddressEntry { get { return this; } }
        public string Address { get { return address; } }
        /// <summary>
        /// The current user is always an SMTP entry here, so GetExchangeUser has nothing to give.
        /// Under Exchange, Outlook gives an Exchange entry type and an ExchangeUser.
        /// </summary>
        public OlAddressEntryUserType AddressEntryUserType { get { return OlAddressEntryUserType.olSmtpAddressEntry; } }
        public ExchangeUser GetExchangeUser() { return null; }
    }

    public class StandInInspectors : Inspectors
    {
        private readonly List<Inspector> open = new List<Inspector>();
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void Open(StandInInspector inspector)
        {
            open.Add(inspector);
            inspector.Close += () => open.Remove(inspector);
            if (NewInspector != null)
                NewInspector(inspector);
        }

        public IEnumerator GetEnumerator() { return open.GetEnumerator(); }
    }

    public class StandInInspector : Inspector
    {
        private readonly StandInApplication application;

        internal StandInInspector(StandInApplication application, StandInMailItem item)
        {
            this.application = application;
            CurrentItem = item;
        }

        public object CurrentItem { get; private set; }
        public event InspectorEvents_10_CloseEventHandler Close;

        /// <summary>Closes the compose window: the inspector's Close event, then it is no longer active.</summary>
        public void CloseWindow()
        {
            if (Close != null)
                Close();
            if (application.CurrentInspector == this)
                application.CurrentInspector = null;
        }
    }

    public class StandInExplorer : Explorer
    {
        private readonly StandInApplication application;
        public StandInExplorer(StandInApplication application) { this.application = application; }

        public object ActiveInlineResponse { get; private set; }
        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        public event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;

        /// <summary>Starts a reply inside the explorer, as Outlook's Reply without a new window.</summary>
        public StandInMailItem StartInlineResponse()
        {
            StandInMailItem item = application.CreateMailItem();
            ActiveInlineResponse = item;
            if (InlineResponse != null)
                InlineResponse(item);
            return item;
        }

        public void CloseInlineResponse()
        {
            ActiveInlineResponse = null;
            if (InlineResponseClose != null)
                InlineResponseClose();
        }
    }

    public class StandInMailItem : MailItem
    {
        private readonly StandInApplication application;
        private string body = "";
        private string htmlBody = "<html><body></body></html>";

        internal StandInMailItem(StandInApplication application)
        {
            this.application = application;
            BodyFormat = OlBodyFormat.olFormatHTML;
            Attachments = new StandInAttachments(this);
            UserProperties = new StandInUserProperties();
            PropertyAccessor = new StandInPropertyAccessor();
        }

        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Subject { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public bool Sent { get; private set; }
        public Attachments Attachments { get; private set; }
        public UserProperties UserProperties { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }
        public AddressEntry Sender { get; private set; }
        public Account SendUsingAccount { get { return null; } }

        /// <summary>The plain text of the body; for an HTML mail it follows HTMLBody.</summary>
        public string Body
        {
            get { return body; }
            set
            {
                body = value ?? "";
                htmlBody = "<html><body>" + WebUtility.HtmlEncode(body).Replace("\n", "<br>\n") + "</body></html>";
            }
        }

        public string HTMLBody
        {
            get { return htmlBody; }
            set
            {
                htmlBody = value ?? "";
                // Tags are stripped by pattern, and only <br> and </p> become line breaks, a much
                // rougher conversion than Outlook's own plain text from HTML.
                body = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(htmlBody, "<br>|</p>", "\n"), "<[^>]*>", ""));
            }
        }

        public event ItemEvents_10_BeforeAttachmentAddEventHandler BeforeAttachmentAdd;
        public event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        public event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
        public event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        public event ItemEvents_10_SendEventHandler Send;

        internal bool RaiseBeforeAttachmentAdd(Attachment attachment)
        {
            bool cancel = false;
            if (BeforeAttachmentAdd != null)
                BeforeAttachmentAdd(attachment, ref cancel);
            return cancel;
        }

        internal void RaiseAttachmentAdd(Attachment attachment)
        {
            if (AttachmentAdd != null)
                AttachmentAdd(attachment);
        }

        internal void RaiseAttachmentRemove(Attachment attachment)
        {
            if (AttachmentRemove != null)
                AttachmentRemove(attachment);
        }

        /// <summary>Outlook's Delete of a draft: BeforeDelete may cancel it.</summary>
        public bool Delete()
        {
            // Nothing is removed here, and the caller closes the window when this returns true,
            // whereas Outlook deletes the item.
            bool cancel = false;
            if (BeforeDelete != null)
                BeforeDelete(this, ref cancel);
            return !cancel;
        }

        /// <summary>
        /// Outlook's Send: the application's ItemSend, then the item's Send, either may cancel;
        /// a sent mail is written to SentFolder and its folder returned, null when cancelled.
        /// </summary>
        public string SendMail()
        {
            if (application.RaiseItemSend(this))
                return null;
            bool cancel = false;
            if (Send != null)
                Send(ref cancel);
            if (cancel)
                return null;
            Sent = true;
            Sender = application.Session.CurrentUser.AddressEntry;
            return writeSent();
        }

        private string writeSent()
        {
            string folder = Path.Combine(application.SentFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
            Directory.CreateDirectory(folder);
            string header = "From: " + Sender.Address + "\nTo: " + To + "\nCc: " + CC + "\nBcc: " + BCC + "\nSubject: " + Subject + "\n";
            File.WriteAllText(Path.Combine(folder, "message.txt"), header + "\n" + Body);
            if (BodyFormat == OlBodyFormat.olFormatHTML)
                File.WriteAllText(Path.Combine(folder, "message.html"), HTMLBody);
            foreach (StandInAttachment attachment in Attachments)
                attachment.SaveAsFile(Path.Combine(folder, attachment.FileName));
            return folder;
        }
    }

    public class StandInAttachments : Attachments
    {
        private readonly StandInMailItem item;
        private readonly List<Attachment> attachments = new List<Attachment>();

        internal StandInAttachments(StandInMailItem item) { this.item = item; }

        public int Count { get { return attachments.Count; } }
        public IEnumerator GetEnumerator() { return new List<Attachment>(attachments).GetEnumerator(); }

        /// <summary>
        /// Adds a copy of the file: BeforeAttachmentAdd may cancel, then AttachmentAdd follows;
        /// returns null when cancelled.
        /// </summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            // Source must be a file path given as a string, whereas Outlook also takes an item as
            // the source. Type and Position are not used, so every attachment is by value and goes
            // at the end.
            string path = (string)Source;
            string name = DisplayName as string;
            StandInAttachment attachment = new StandInAttachment(this, path, string.IsNullOrEmpty(name) ? Path.GetFileName(path) : name);
            if (item.RaiseBeforeAttachmentAdd(attachment))
                return null;
            attachments.Add(attachment);
            item.RaiseAttachmentAdd(attachment);
            return attachments.Contains(attachment) ? attachment : null;
        }

        internal void Remove(StandInAttachment attachment)
        {
            if (attachments.Remove(attachment))
                item.RaiseAttachmentRemove(attachment);
        }
    }

    public class StandInAttachment : Attachment
    {
        private readonly StandInAttachments parent;
        private readonly byte[] content;

        internal StandInAttachment(StandInAttachments parent, string path, string displayName)
        {
            this.parent = parent;
            content = File.ReadAllBytes(path);
            PathName = path;
            FileName = System.IO.Path.GetFileName(path);
            DisplayName = displayName;
            PropertyAccessor = new StandInPropertyAccessor();
        }

        public string DisplayName { get; set; }
        public string FileName { get; private set; }
        public string PathName { get; private set; }
        public int Size { get { return content.Length; } }
        public OlAttachmentType Type { get { return OlAttachmentType.olByValue; } }
        public PropertyAccessor PropertyAccessor { get; private set; }
        public void Delete() { parent.Remove(this); }
        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, content); }

        /// <summary>Outlook's temporary copy of a file being attached.</summary>
        public string GetTemporaryFilePath()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            path = System.IO.Path.Combine(path, FileName);
            SaveAsFile(path);
            return path;
        }
    }

    public class StandInPropertyAccessor : PropertyAccessor
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>Throws for a property that is not set, as Outlook does.</summary>
        public object GetProperty(string SchemaName)
        {
            object value;
            if (!properties.TryGetValue(SchemaName, out value))
                throw new ArgumentException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            return value;
        }

        /// <summary>
        /// Any name and value are kept as given, with no check of the schema name or of the value's
        /// type, both of which Outlook checks.
        /// </summary>
        public void SetProperty(string SchemaName, object Value) { properties[SchemaName] = Value; }

        public void DeleteProperty(string SchemaName)
        {
            if (!properties.Remove(SchemaName))
                throw new ArgumentException("The property \"" + SchemaName + "\" cannot be deleted.");
        }
    }

    public class StandInUserProperties : UserProperties
    {
        private readonly Dictionary<string, UserProperty> properties = new Dictionary<string, UserProperty>();

        public UserProperty this[object Index]
        {
            get
            {
                UserProperty property;
                properties.TryGetValue((string)Index, out property);
                return property;
            }
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            // The Type and the other arguments are not used, so every property holds any value,
            // whereas Outlook creates a property of the requested type.
            UserProperty property = new StandInUserProperty();
            properties[Name] = property;
            return property;
        }
    }

    /// <summary>A text property: cleared, it reads as an empty text, as in Outlook.</summary>
    public class StandInUserProperty : UserProperty
    {
        private object value = "";
        public dynamic Value { get { return value; } set { this.value = value ?? ""; } }
    }
}
