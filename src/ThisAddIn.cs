/*
 * Lets the user publish a file from an Outlook mail: the file is uploaded, recorded on the mail,
 * and then either linked in the body or attached as a small HTML envelope whose named MAPI
 * property holds the add-in's key. The bool attachFile overload reads per-mail defaults, which are
 * encrypted into a mail user property and valid for one hour, and may show AttachmentsForm before
 * handing off to the overload that publishes and inserts. The record of published files lives in
 * the mail's attachment property, read with getAssociatedAttachments and written with
 * saveAssociatedAttachments. When the mail is sent, ItemSent commits every entry that is still
 * referenced, either by a link in the body or by an envelope's key, then purges the list, adds a
 * metadata comment and removes the record. Startup stores the running instance in a static field
 * that the static helpers and EventHandling can reach.
 */
using System;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Net;
using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices;

namespace PriroVel
{
    public partial class TDAddIn
    {
        /// <summary>
        /// Sets loadedTDAddIn before EventHandling is built, so the handler receives the live
        /// instance and the static LoadedTDAddIn is already non-null when it is constructed.
        /// </summary>
        private void TDAddIn_Startup(object sender, System.EventArgs e)
        {
            loadedTDAddIn = this;

            AssemblyName aN = Assembly.GetExecutingAssembly().GetName();
            // The first log line holds a local timestamp in yy-MM-dd HH:mm:ss form, the assembly
            // name and version, and the Outlook version string.
            TDLogging.initLogging("[" + DateTime.Now.ToString("yy-MM-dd HH:mm:ss") + "] *** Loaded: " + aN.Name + " " + aN.Version.ToString() + " *** Outlook version: " + Application.Version);

            eventHandler = new EventHandling(loadedTDAddIn);

            // The culture is built from Outlook's UI language ID, so culture-sensitive lookups
            // made later on this thread follow Outlook's UI language rather than the Windows one.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Application.LanguageSettings[Office.MsoAppLanguageID.msoLanguageIDUI]);
        }

        private void TDAddIn_Shutdown(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Office calls this to get the ribbon customization, and each call returns a new Ribbon.
        /// </summary>
        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // FinishInitialization runs InternalStartup before OnStartup, so these handlers are
            // attached before the Startup event is raised.
            this.Startup += new System.EventHandler(TDAddIn_Startup);
            this.Shutdown += new System.EventHandler(TDAddIn_Shutdown);
        }

        #endregion
    }
}

namespace PriroVel
{
    using Office = Microsoft.Office.Core;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using System.Windows.Forms;
    using System.IO;
    using Microsoft.Office.Tools;

    public sealed partial class TDAddIn : OutlookAddInBase
    {
        // Named MAPI property that carries the add-in's key on an envelope attachment.
        public const string attachmentIDShema = "http://schemas.microsoft.com/mapi/string/{E7CE16A3-81AD-45CF-87E5-5546C0D9965F}/key";
        /// <summary>
        /// Name of the mail user property that holds the encrypted, time-limited defaults used by
        /// getDefaults and storeDefaults.
        /// </summary>
        private const string TD_DEFAULTS_PROPERTY = "TDDefaults";

        /// <summary>
        /// Stays null until TDAddIn_Startup runs, and the static members read it through
        /// LoadedTDAddIn.
        /// </summary>
        private static TDAddIn loadedTDAddIn;
        // Set while the add-in adds an envelope itself, so the attachment events leave it alone.
        private static bool addingAttachment = false;
        private EventHandling eventHandler;

        #region PUBLIC

        /// <summary>
        /// Returns the key only when the named property can be read and TDAttachments.isValidKey
        /// accepts it; any other case, including an ordinary attachment without the property, is
        /// logged and gives null.
        /// </summary>
        public static string getAttachmentKey(Outlook.Attachment attachment)
        {
            string retVal = null;

            Outlook.PropertyAccessor pacc = attachment.PropertyAccessor;
            try
            {
                // A value that is not a string throws InvalidCastException here, and the same
                // catch turns it into a logged null.
                retVal = (string)pacc.GetProperty(attachmentIDShema);
            }
            catch (Exception ex)
            {
                TDLogging.log("pacc.GetProperty for attachment \"" + attachment.DisplayName + "\" Error: " + ex.Message);
            }
            finally
            {
                // The accessor is released in finally, so it is freed whether or not the read
                // throws.
                Marshal.ReleaseComObject(pacc);
            }

            // The check also covers a key that was read successfully but is malformed, so callers
            // only ever see a valid key or null.
            if (!TDAttachments.isValidKey(retVal))
            {
                if (retVal == null)
                {
                    TDLogging.log("getAttachmentKey: key is null ");
                }
                else
                {
                    TDLogging.log("getAttachmentKey: bad key \"" + retVal + "\"");
                }
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Three checks run in order: status, then server connection, then registration. Each
        /// failure shows its own message and returns false. A failed status check shows its message
        /// through checkStatus, because showIt defaults to true.
        /// </summary>
        public static bool canAddAttachment(bool optional)
        {
            bool retVal = false;

            if (checkStatus())
            {
                if (TDConnectionInfo.checkConnection())
                {
                    retVal = TDConnectionInfo.checkRegistration();
                    if (!retVal)
                    {
                        MessageBox.Show(TDStrings.NotRegistered, TDStrings.RegistrationCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show(TDBrand.brandedString(TDStrings.BrandedServerConnectionError), TDStrings.ConnectionFailed, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Calls checkVersion first, then uses connection info that is already held, and loads it
        /// only if none is held yet.
        /// </summary>
        public static bool checkStatus(bool showIt = true)
        {
            TDUtils.checkVersion();

            bool retVal = TDConnectionInfo.haveTDInfo();
            if (!retVal)
            {
                retVal = TDConnectionInfo.loadInfo();
            }

            // The "before you begin" notice appears only when the caller wants it shown and
            // neither the cached nor the loaded info was available.
            if (showIt && !retVal)
            {
                TDUtils.showMessage(TDBrand.brandedString(TDStrings.BrandedBeforeYouBegin), TDBrand.brandedString(TDStrings.BrandedAttachmetHandling), MessageBoxIcon.Information);
            }

            return retVal;
        }

        public static TDAddIn LoadedTDAddIn { get => loadedTDAddIn; }
        public static bool AddingAttachment { get => addingAttachment; }

        #endregion
        #region PRIVATE ADDIN FUNCS

        /// <summary>
        /// Uses the open inspector's item first and falls back to the explorer's inline reply.
        /// Returns null when neither holds a MailItem, and the caller owns and must release the
        /// object it gets back.
        /// </summary>
        private Outlook.MailItem GetCurrentMailItem()
        {
            Outlook.Inspector inspector = this.Application.ActiveInspector();
            Outlook.MailItem retVal = null;

            if (inspector == null)
            {
                Outlook.Explorer explorer = this.Application.ActiveExplorer();

                try
                {
                    // ActiveInlineResponse is read by late binding through IDispatch, and the
                    // result is null if it is not a MailItem.
                    retVal = explorer.GetType().InvokeMember("ActiveInlineResponse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, explorer, null) as Outlook.MailItem;
                }
                finally
                {
                    Marshal.ReleaseComObject(explorer);
                }

                return retVal;
            }

            var item = inspector.CurrentItem;

            if (item != null)
            {
                // A non-mail item, such as an appointment, is released here and the method returns
                // null.
                if (item is Outlook.MailItem)
                    retVal = item as Outlook.MailItem;
                else
                    Marshal.ReleaseComObject(item);
            }

            return retVal;
        }
        /// <summary>
        /// A mail with no stored list is given the text "[]", so callers always get a TDAttachments
        /// object, which is empty in that case.
        /// </summary>
        public TDAttachments getAssociatedAttachments(Outlook.MailItem currentMailItem)
        {
            string att = AttachmentProperty.getAttachmentProperty(currentMailItem);

            if (att == null)
            {
                att = "[]";
            }

            return new TDAttachments(att);
        }
        /// <summary>
        /// Counterpart of getAssociatedAttachments: the list is turned into text with
        /// getAttachmentList and written back to the same mail property.
        /// </summary>
        internal void saveAssociatedAttachments(Outlook.MailItem currentMailItem, TDAttachments att)
        {
            string value = att.getAttachmentList();

            AttachmentProperty.setAttachmentProperty(currentMailItem, value);
        }
        /// <summary>
        /// Looks for an address entry in this order: the mail's Sender, then the sending account's
        /// user, then the session's current user. Exchange entries are resolved to their primary
        /// SMTP address, and "unknownSender" remains only when that Exchange lookup returns null.
        /// </summary>
        private string getSenderAddress(Outlook.MailItem mail)
        {
            Outlook.AddressEntry ae = mail.Sender;
            string emailAddress = "unknownSender";

            if (ae == null)
            {
                Outlook.Account account = mail.SendUsingAccount;

                if (account != null)
                    ae = account.CurrentUser.AddressEntry;
                else
                {
                    ae = Application.Session.CurrentUser.AddressEntry;
                }
            }

            if (ae.AddressEntryUserType == Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry ||
              ae.AddressEntryUserType == Outlook.OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
            {
                Outlook.ExchangeUser exchUser = ae.GetExchangeUser();

                if (exchUser != null)
                    emailAddress = exchUser.PrimarySmtpAddress;
                else
                {
                    TDLogging.log("sender.GetExchangeUser() returned NULL");
                }
            }
            else
            {
                emailAddress = ae.Address;
            }
            return emailAddress;
        }
        /// <summary>
        /// Builds one shared header (date, from, to, optional CC/BCC, subject) and adds a copy of
        /// it, followed by that file's own lines, as the comment on each listed attachment.
        /// </summary>
        private void addMetadataComment(Outlook.MailItem currentMailItem, TDAttachments att)
        {
            string newline = "\n";
            string metaComment = TDStrings.EmailInfoHeader + newline;
            // The "u" pattern gives a sortable date and time ending in Z.
            metaComment += TDStrings.Date + ": " + DateTime.Now.ToString("u") + newline;
            metaComment += TDStrings.EmailFrom + ": " + getSenderAddress(currentMailItem) + newline;
            string emailAddresses = currentMailItem.To;
            if (emailAddresses == null) emailAddresses = "";
            metaComment += TDStrings.EmailTo + ": " + emailAddresses + newline;
            emailAddresses = currentMailItem.CC;
            // CC and BCC lines appear only when non-empty, while To and Subject are always
            // written, as empty text if they are null.
            if (emailAddresses != null && emailAddresses.Length > 0)
                metaComment += TDStrings.EmailCc + ": " + emailAddresses + newline;
            emailAddresses = currentMailItem.BCC;
            if (emailAddresses != null && emailAddresses.Length > 0)
                metaComment += TDStrings.EmailBcc + ": " + emailAddresses + newline;
            string emailSubject = currentMailItem.Subject;
            if (emailSubject == null) emailSubject = "";
            metaComment += TDStrings.EmailSubject + ": " + emailSubject + newline;

            Attachment attachment;
            int index = 0;
            // The index is post-incremented, so entries 0, 1, 2 and so on are visited until
            // getAttachmentAtIndex returns null.
            while ((attachment = att.getAttachmentAtIndex(index++)) != null)
            {
                // Each entry starts again from the shared header, so one file's lines never appear
                // in the next file's comment.
                string addingString = metaComment;
                addingString += newline;
                // Backslashes become forward slashes, so a path like C:\docs\a.pdf is shown as
                // C:/docs/a.pdf.
                addingString += TDStrings.OriginalFile + ": " + attachment.originalPath.Replace("\\", "/") + newline;
                addingString += TDStrings.PublishedName + ": " + attachment.publishedName + newline;
                addingString += TDStrings.Expires + ": " + attachment.publishExpiryTime + newline;
                
                att.addComment(addingString, ref attachment);
            }
        }

        /// <summary>
        /// Fills the HTML template's Target-* placeholders, writes the result to a new file in the
        /// temp folder, and returns its path. The caller attaches and then deletes that file.
        /// </summary>
        private string attachmentEnvelope(string publishName, ref Attachment att)
        {
            string tempDir = Path.GetTempPath();
            string fName = Path.GetFileNameWithoutExtension(publishName);
            string enveloppePath = tempDir + fName + ".html";
            string enveloppeContent = TDHtmlTemplate.getHtmlWrapper();
            enveloppeContent = enveloppeContent.Replace("Target-URL", att.publishedUrl);
            // The name is HTML-encoded so characters such as & or < in a file name cannot break
            // the envelope markup.
            enveloppeContent = enveloppeContent.Replace("Target-Name", WebUtility.HtmlEncode(publishName));
            // The size shown comes from the local file at att.path, so that file must still exist
            // when the envelope is built.
            string sizeText = TDUtils.dispayUnits(new FileInfo(att.path).Length);
            enveloppeContent = enveloppeContent.Replace("Target-Size", sizeText);
            string expireText;
            try
            {
                // The trailing Z is removed and the "s" pattern parsed, then the time is rewritten
                // in RFC 1123 ("r") form. If parsing fails, the raw expiry text is used instead.
                expireText = DateTime.ParseExact(att.publishExpiryTime.TrimEnd('Z'), "s", CultureInfo.InvariantCulture).ToString("r");
            }
            catch
            {
                expireText = att.publishExpiryTime;
            }
            enveloppeContent = enveloppeContent.Replace("Target-Expiry", expireText);
            // If the file is password protected the placeholder becomes empty; otherwise it is
            // replaced with the word hidden.
            if (att.passwordProtected)
                enveloppeContent = enveloppeContent.Replace("Target-Password-Protected", "");
            else
                enveloppeContent = enveloppeContent.Replace("Target-Password-Protected", "hidden");

            // Name collisions are resolved in sequence: report.pdf gives report.html, then
            // report(2).html, report(3).html, and so on.
            int counter = 2;
            while (File.Exists(enveloppePath))
            {
                enveloppePath = tempDir + fName + "(" + counter + ").html";
                counter++;
            }

            // CreateNew throws if a file with that name appears between the existence check and
            // this call.
            FileStream fS = new FileStream(enveloppePath, FileMode.CreateNew);
            StreamWriter sW = new StreamWriter(fS);
            sW.Write(enveloppeContent);
            sW.Close();
            fS.Close();

            return enveloppePath;
        }

        /// <summary>
        /// Commits the inline attachments whose link is still in the body; returns whether any
        /// was committed. The others stay purgeable.
        /// </summary>
        private bool process_inlined_attachments(Outlook.MailItem mailItem, TDAttachments att)
        {
            bool processed = false;
            // For an HTML body the HTML source is searched; otherwise, including rich text, the
            // plain Body is. A null body is treated as empty.
            string body = (mailItem.BodyFormat == Outlook.OlBodyFormat.olFormatHTML ? mailItem.HTMLBody : mailItem.Body) ?? "";
            Attachment attachment;
            int index = 0;
            while ((attachment = att.getAttachmentAtIndex(index++)) != null)
            {
                // Only inline entries that have a published URL appearing in the body are
                // committed, so a link the user deleted leaves its entry uncommitted.
                if (attachment.inlined && attachment.publishedUrl != null && body.Contains(attachment.publishedUrl))
                {
                    att.commitAttachment(attachment.getKey());
                    processed = true;
                }
            }
            return processed;
        }

        /// <summary>
        /// Uploads the file under a unique name, publishes it and records it on the current mail,
        /// then puts a link into the body (inline) or attaches the HTML envelope carrying the key.
        /// append marks a later file of the same batch, whose link follows the previous one.
        /// </summary>
        public void attachFile(string filePath, string originalFilePath, string myName, string publishName, string displayName, string password, int expireTime, bool inline, bool append)
        {
            Outlook.MailItem mailItem = GetCurrentMailItem();
            TDAttachments atts = getAssociatedAttachments(mailItem);
            // publishName is passed in both name positions. A null result means nothing was added,
            // so the method stops without publishing or touching the mail.
            Attachment att = atts.addAttachment(inline, filePath, originalFilePath, publishName, expireTime, password, publishName);
            if (att == null)
                return;
            try
            {
                atts.publishFile(ref att);
            }
            finally
            {
                // The list is saved in finally, so the mail's record includes the new entry even
                // when publishing throws; the exception still propagates.
                saveAssociatedAttachments(mailItem, atts);
            }

            if (inline)
            {
                if (mailItem.BodyFormat == Outlook.OlBodyFormat.olFormatHTML)
                {
                    // The first link of a batch is preceded by a <br>, while appended links follow
                    // straight on. The link is inserted before the last </body>, matched
                    // case-insensitively, or appended if there is no such tag.
                    string link = (append ? "" : "<br>") + "<p><a href=\"" + att.publishedUrl + "\">" + WebUtility.HtmlEncode(displayName) + "</a></p>";
                    string html = mailItem.HTMLBody ?? "";
                    int end = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
                    mailItem.HTMLBody = end < 0 ? html + link : html.Insert(end, link);
                }
                else
                {
                    // In plain text each link is written as "name: url" on its own line, with an
                    // extra blank line before the first link of a batch.
                    mailItem.Body = (mailItem.Body ?? "") + (append ? "" : "\r\n") + "\r\n" + displayName + ": " + att.publishedUrl;
                }
                // Inline links need no envelope, so the method ends here.
                return;
            }

            string envelope = attachmentEnvelope(publishName, ref att);
            addingAttachment = true;
            try
            {
                // An olByValue attachment stores a copy of the file inside the item, which is why
                // the temp envelope can be deleted in finally.
                Outlook.Attachment outlookAttachment = mailItem.Attachments.Add(envelope, Outlook.OlAttachmentType.olByValue, Type.Missing, displayName);
                Outlook.PropertyAccessor pacc = outlookAttachment.PropertyAccessor;
                // The key written here is what getAttachmentKey reads back in ItemSent to commit
                // this file at send time.
                pacc.SetProperty(attachmentIDShema, att.getKey());
                Marshal.ReleaseComObject(pacc);
            }
            finally
            {
                addingAttachment = false;
                File.Delete(envelope);
            }
        }

        /// <summary>
        /// Returns false when the file should be left as a standard attachment: the stored defaults
        /// say so for a non-add-in file, or the dialog is cancelled for an add-in file or with
        /// "standard" chosen. Returns true after publishing, or when the dialog is cancelled for
        /// any other file.
        /// </summary>
        public bool attachFile(string filePath, string originalFilePath, string displayName, bool append, bool isTDAttachment, bool largeFile = false)
        {
            bool inline;
            int expireTime;
            string password, title, publishName;
            bool useForAll;
            bool standardAttachment;
            string myName = displayName;
            bool htmlBody;

            getDefaults(out password, out title, out expireTime, out inline, out useForAll, out standardAttachment);
            if (standardAttachment && !isTDAttachment)
                return false;

            Outlook.MailItem currentMailItem = GetCurrentMailItem();
            // htmlBody is true only for a rich-text body, and that forces the inline mode.
            htmlBody = currentMailItem.BodyFormat == Outlook.OlBodyFormat.olFormatRichText;
            // This mail reference is released here, and the calls that follow fetch the current
            // mail again on their own.
            Marshal.ReleaseComObject(currentMailItem);

            if (htmlBody)
                inline = true;

            publishName = myName;
            // An empty title falls back to the file name.
            if (title == "")
                title = myName;

            if (inline)
                displayName = title;
            else
                displayName = publishName;

            if (!useForAll)
            {
                AttachmentsForm aForm = new AttachmentsForm(myName, publishName, title, password, expireTime, inline, isTDAttachment || largeFile, htmlBody);
                aForm.ShowDialog();
                if (!aForm.addAttachment)
                {
                    if (isTDAttachment || aForm.standardAttachment)
                    {
                        // Choosing standard with use-as-defaults stores standardAttachment=true.
                        // For the next hour, getDefaults then makes non-add-in files return false
                        // at once, without the dialog.
                        if (aForm.standardAttachment && aForm.useAsDefaults)
                            storeDefaults("", "", TDDefaults.ExpireTime, false, false, true);

                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                password = aForm.password;
                expireTime = aForm.expireTime;
                publishName = aForm.publishName;
                inline = aForm.inline;

                if (inline)
                    displayName = aForm.title;
                else
                    displayName = publishName;

                // A title equal to the file name is stored as empty, so the next file falls back
                // to its own name instead of reusing this one.
                storeDefaults(password, (aForm.title == myName) ? "" : aForm.title, expireTime, inline, aForm.useAsDefaults);
            }

            attachFile(filePath, originalFilePath, myName, publishName, displayName, password, expireTime, inline, append);
            return true;
        }

        /// <summary>
        /// Starts from TDDefaults and overrides the values from the mail's encrypted property when
        /// it decodes to seven fields. Outputs stay at the built-in defaults when there is no
        /// current mail or no property.
        /// </summary>
        public void getDefaults(out string password, out string title, out int expire, out bool inline, out bool useForAll, out bool standardAttachment)
        {
            title = TDDefaults.DefaultTitle;
            useForAll = false;
            password = TDDefaults.AttachmentPassword;
            expire = TDDefaults.ExpireTime;
            inline = TDDefaults.DefaultInlineAttachments;
            standardAttachment = false;


            Outlook.MailItem currentMailItem = this.GetCurrentMailItem();
            Outlook.Inspector inspector = this.Application.ActiveInspector();
            if (inspector != null) Marshal.ReleaseComObject(inspector);
            if (currentMailItem == null)
                return;
            Outlook.UserProperties props = currentMailItem.UserProperties;
            Outlook.UserProperty prop = props[TD_DEFAULTS_PROPERTY];

            if (prop != null)
            {
                string stored = prop.Value;
                // A value that is not Base64 or fails to decrypt, e.g. stored under another
                // profile, reads as empty and is cleared below as malformed.
                if (stored != "")
                {
                    try
                    {
                        byte[] decrypted = TDUtils.unprotectedData(System.Convert.FromBase64String(stored));
                        stored = System.Text.Encoding.UTF8.GetString(decrypted);
                    }
                    catch (Exception ex)
                    {
                        TDLogging.log("getDefaults() decryption error: " + ex.Message);
                        stored = "";
                    }
                    char[] delimeters = { ':' };
                    // The limit of 8 means a string with extra colons splits into 8 parts and is
                    // rejected. A stored string such as 7:<filetime>:True:False:pw:title:False
                    // splits into exactly 7 parts.
                    string[] components = stored.Split(delimeters, 8);
                    if (components.Length != 7)
                    {
                        prop.Value = null;
                    }
                    else
                    {
                        string dString;
                        long expires = 0;

                        try
                        {

                            expire = Int32.Parse(components[0]);
                            expires = Int64.Parse(components[1]);
                            inline = Boolean.Parse(components[2]);
                            useForAll = Boolean.Parse(components[3]);
                            // Colons in the password and title were stored as '\n' by
                            // storeDefaults and are restored here.
                            dString = components[4]; password = dString.Replace('\n', ':');
                            dString = components[5]; title = dString.Replace('\n', ':');
                            standardAttachment = Boolean.Parse(components[6]);
                        }
                        catch (Exception ex)
                        {
                            TDLogging.log("getDefaults() parsing error: " + ex.Message);
                            // A parse error forces expires to 0, so the property is cleared below.
                            // Fields parsed before the failing one keep their stored values.
                            expires = 0;
                        }
                        // Once the one-hour stamp has passed, the property is cleared and the
                        // standard and use-for-all choices fall back to false; the other parsed
                        // values are still returned.
                        if (expires < DateTime.Now.ToFileTimeUtc())
                        {
                            prop.Value = null;
                            standardAttachment = false;
                            useForAll = false;
                        }
                    }
                }
            }

            if (props != null) Marshal.ReleaseComObject(props);
            Marshal.ReleaseComObject(currentMailItem);
        }

        /// <summary>
        /// The stored text holds expire, an expiry one hour ahead as a UTC file time, inline,
        /// use-for-all, the password and title with ':' replaced by '\n', and standard. It is
        /// encrypted with protectedData and kept as Base64 text in an olText user property, which
        /// is created if missing.
        /// </summary>
        public void storeDefaults(string password, string title, int expire, bool inlined, bool useForAll, bool standardAttachment = false)
        {
            Outlook.MailItem currentMailItem = this.GetCurrentMailItem();
            if (currentMailItem == null)
                return;

            try
            {
                DateTime future = DateTime.Now;
                future = future.AddHours(1.0);
                long expires = future.ToFileTimeUtc();

                String stored = expire.ToString() + ":" + expires.ToString() + ":" + inlined.ToString() + ":" + useForAll.ToString();
                stored += ":" + password.Replace(':', '\n');
                stored += ":" + title.Replace(':', '\n');
                stored += ":" + standardAttachment.ToString();

                byte[] enc = TDUtils.protectedData(System.Text.Encoding.UTF8.GetBytes(stored));
                Outlook.UserProperties props = currentMailItem.UserProperties;
                Outlook.UserProperty prop = props[TD_DEFAULTS_PROPERTY];
                if (prop == null)
                {
                    prop = props.Add(TD_DEFAULTS_PROPERTY, Outlook.OlUserPropertyType.olText, Type.Missing, Type.Missing);
                }

                Marshal.ReleaseComObject(props);

                prop.Value = System.Convert.ToBase64String(enc);
            }
            catch (System.Exception e)
            {
                // Any failure while encoding, encrypting or writing is shown to the user rather
                // than thrown.
                TDUtils.showMessage(e.ToString(), TDStrings.EncryptionError, MessageBoxIcon.Information);
            }
            finally
            {
                // The mail reference from GetCurrentMailItem is released on every path through the
                // try.
                Marshal.ReleaseComObject(currentMailItem);
            }
        }

        /// <summary>
        /// Returns true to block sending. Only mails that carry the attachment property are
        /// processed; any other mail returns false at once.
        /// </summary>
        public bool ItemSent(Outlook.MailItem mailItem)
        {
            bool blocking = false;

            if (AttachmentProperty.hasAttachmentProperty(mailItem))
            {
                if (!canAddAttachment(true))
                {
                    DialogResult dr = MessageBox.Show(TDBrand.brandedString(TDStrings.BrandedSendAnyway), TDBrand.brandedString(TDStrings.NoConnection), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    // When the checks fail, the user chooses: "No" blocks sending, while "Yes"
                    // sends the mail without committing anything.
                    return (dr == DialogResult.No);
                }

                TDConnectionInfo.resetNextCheck();

                try
                {
                    TDAttachments att = getAssociatedAttachments(mailItem);
                    // Inline links are committed first, then every envelope whose key can be read
                    // is committed, and only after that are the remaining entries purged.
                    bool processed = process_inlined_attachments(mailItem, att);

                    foreach (Outlook.Attachment attachment in mailItem.Attachments)
                    {
                        // Ordinary attachments carry no key, so each of them logs a null-key line
                        // and is skipped.
                        String key = getAttachmentKey(attachment);
                        if (key != null)
                        {
                            processed = true;
                            att.commitAttachment(key);
                        }
                    }
                    att.purgeAttachments();

                    // The metadata comment is written only when at least one file was committed.
                    if (processed)
                        addMetadataComment(mailItem, att);

                    AttachmentProperty.removeAttachmentProperty(mailItem);

                    Outlook.PropertyAccessor pacc = mailItem.PropertyAccessor;
                    // Writes false to this named MAPI property after the record has been removed.
                    pacc.SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B", false);
                    Marshal.ReleaseComObject(pacc);
                }

                catch (Exception ex)
                {
                    TDUtils.handleGernericException(ex);
                    // Any failure during processing is reported and blocks sending, and the
                    // attachment property is then left on the mail.
                    blocking = true;
                }
            }

            return blocking;
        }
        #endregion
    }
}
