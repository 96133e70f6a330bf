// Stand-in for Microsoft.Office.Interop.Outlook (Outlook's primary interop assembly), which no
// package registry serves. It declares, under the real names and in the interop's shape, only the
// members that the add-in calls; the classes in StandInOutlook.cs implement them.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }
    /// <summary>
    /// Only olText is declared, while Outlook's enumeration also has other property types such as
    /// olNumber and olDateTime.
    /// </summary>
    public enum OlUserPropertyType { olText = 1 }
    public enum OlAddressEntryUserType { olExchangeUserAddressEntry = 0, olExchangeRemoteUserAddressEntry = 5, olSmtpAddressEntry = 30 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();
    public delegate void ItemEvents_10_BeforeAttachmentAddEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_AttachmentRemoveEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public interface _Application
    {
        string Version { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        NameSpace Session { get; }
        Inspectors Inspectors { get; }
        Inspector ActiveInspector();
        Explorer ActiveExplorer();
    }

    public interface Application : _Application, ApplicationEvents_11_Event { }

    public interface NameSpace
    {
        Recipient CurrentUser { get; }
    }

    public interface Recipient
    {
        AddressEntry AddressEntry { get; }
    }

    public interface Account
    {
        Recipient CurrentUser { get; }
    }

    public interface AddressEntry
    {
        string Address { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        ExchangeUser GetExchangeUser();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : IEnumerable, InspectorsEvents_Event { }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface _Inspector
    {
        object CurrentItem { get; }
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event { }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    public interface _Explorer
    {
        object ActiveInlineResponse { get; }
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event { }

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_BeforeAttachmentAddEventHandler BeforeAttachmentAdd;
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        event ItemEvents_10_SendEventHandler Send;
    }

    public interface _MailItem
    {
        string To { get; set; }
        string CC { get; set; }
        string BCC { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        bool Sent { get; }
        Attachments Attachments { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        AddressEntry Sender { get; }
        Account SendUsingAccount { get; }
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event { }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        /// <summary>
        /// Type, Position and DisplayName are optional in Outlook's interop, so callers may leave
        /// them out there. Here every argument must be passed, with Type.Missing for an unused one.
        /// </summary>
        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface Attachment
    {
        string DisplayName { get; set; }
        string PathName { get; }
        int Size { get; }
        OlAttachmentType Type { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Delete();
        void SaveAsFile(string Path);
        string GetTemporaryFilePath();
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
        void DeleteProperty(string SchemaName);
    }

    public interface UserProperties
    {
        UserProperty this[object Index] { get; }
        /// <summary>
        /// AddToFolderFields and DisplayFormat are optional in Outlook's interop but must be passed
        /// here.
        /// </summary>
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat);
    }

    public interface UserProperty
    {
        dynamic Value { get; set; }
    }
}
