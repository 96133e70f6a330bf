/*
 * Runs the add-in end to end inside a simulated Outlook host. Each test gets a fresh instance, so
 * the constructor first installs the add-in, clears any stored or cached registration and builds a
 * new application and host. Then load() runs the host's load on Ui's thread and keeps the ribbon
 * that the window objects need. The tests open explorer or compose windows on that same thread and
 * queue answers for the dialogs the add-in will show before the step that opens them. They call
 * the add-in's attach, defaults and send steps and check the mail item and the server's file
 * listing through Env.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;
using OutlookStandIn;
using Xunit;

namespace PriroVel.Tests
{
    /// <summary>The add-in loaded by the stand-in Outlook as the VSTO runtime loads it, and its
    /// mail jobs in Outlook's windows (jobs 1 to 6). The server refuses a licence, so attaching and
    /// sending are run from behind that check.</summary>
    public class HostTests
    {
        /// <summary>
        /// TempFile makes a new GUID-named folder and writes an empty file "x" into it. Only the
        /// folder is kept, which gives each test instance its own place for the log, saved
        /// envelopes and the application's output.
        /// </summary>
        readonly string sent = Path.GetDirectoryName(Env.TempFile("x", ""));
        readonly StandInApplication outlook;
        readonly StandInHost host;
        /// <summary>
        /// Set by load() and null before it, so any window built from it must come after load().
        /// </summary>
        Microsoft.Office.Core.IRibbonExtensibility ribbon;

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. Install comes
        /// first because the add-in's start relies on it. ForgetRegistration clears the static
        /// cache and the registry value, so a load starts no background connection test unless a
        /// test stores a registration itself.
        /// </summary>
        public HostTests()
        {
            Env.Install();
            StandInHost.EnsureMachineGuid();
            Env.ForgetRegistration();
            TDUtils.noShow = false;
            outlook = new StandInApplication(Env.User, sent);
            host = new StandInHost(outlook);
        }

        TDAddIn load()
        {
            // The host load runs on Ui's single STA thread, the same thread that later shows the
            // windows and dialogs. The instance is then read from the static LoadedTDAddIn, not
            // from the host.
            ribbon = Ui.Run(() => host.Load(typeof(TDAddIn)));
            return TDAddIn.LoadedTDAddIn;
        }

        static void store(string name, string json)
        {
            // Writes through the add-in's own protected storage under its registry key, so the
            // add-in reads the value back as one it stored itself.
            using (var key = Env.AddInRegistry())
                TDUtils.storeProtectedKey(key, name, json);
        }

        static void answerAttachmentDialog(bool inline, string password = "")
        {
            // Queues the answer without showing anything, so it must be called before the
            // attachFile call that opens the form. Every queued answer must be used before Ui.Run
            // ends, or Run fails.
            Ui.Answer<AttachmentsForm>(form =>
            {
                Ui.Field<CheckBox>(form, "inlineCheckBox").Checked = inline;
                Ui.Field<TextBox>(form, "passwordBox").Text = password;
                // The link title is cleared each time, which leaves the form's own default in
                // place.
                Ui.Field<TextBox>(form, "linkTitle").Text = "";
                Ui.Click(form, "continueButton");
            });
        }

        static string unique(string name)
        {
            // "one.txt" becomes something like "one-3f9a2c.txt": six hex characters of a new GUID
            // go between the name and the extension. The tests find uploads by name in the space's
            // top folder, so earlier runs' files never match.
            return Path.GetFileNameWithoutExtension(name) + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + Path.GetExtension(name);
        }

        [Fact]
        public void StartLoadsTheAddInAndBothRibbonsAndRefreshesFromAStoredRegistration()
        {
            string log = Path.Combine(sent, "addin.log");
            TDLogging.setLogging(log, true);
            MemoryStream agent = new MemoryStream();
            // The agent record is serialized to JSON and stored protected next to a
            // RegistrationInfo record for the same user and version. A load therefore finds a
            // stored registration and starts its background check.
            new DataContractJsonSerializer(typeof(TDConnectionInfo.AgentInfo)).WriteObject(agent, Env.Agent());
            store("AgentInfo", Encoding.UTF8.GetString(agent.ToArray()));
            store("RegistrationInfo", "{\"deviceid\":42,\"registrationState\":1,\"shadowkey\":\"k\",\"user\":\"" + Env.User + "\",\"version\":\"" + Env.Version + "\"}");
            // Set only after the values are stored and left on for the load and the windows below.
            TDUtils.noShow = true;

            TDAddIn addIn = load();
            Assert.NotNull(addIn);
            Assert.Same(addIn, Globals.TDAddIn);
            Ui.Run(() =>
            {
                ExplorerWindow explorer = new ExplorerWindow(outlook, ribbon);
                explorer.Show();
                Assert.Equal(TDStrings.AttacheFile, explorer.Ribbon.Control("attachFileButton").Text);
                Assert.Equal(TDStrings.Settings, explorer.Ribbon.Control("settingsMenu").Text);
                Assert.Equal("garnemex", explorer.Ribbon.Control("braritorGroup").Text);
                Assert.Equal("Version " + typeof(TDAddIn).Assembly.GetName().Version.ToString(3), explorer.Ribbon.Control("infoButton").Text);
                Assert.True(explorer.Ribbon.Control("MyButton2").Available);
                // the background check finds the agent registration and refreshes the controls
                Ui.WaitFor(() => !explorer.Ribbon.Control("connectionButton").Enabled);
                Assert.True(explorer.Ribbon.Control("agentButton").Enabled);
                // stored no longer, so the compose ribbon's load starts no second check
                using (var key = Env.AddInRegistry())
                {
                    key.DeleteValue("AgentInfo");
                    key.DeleteValue("RegistrationInfo");
                }

                // The compose window comes from the explorer, so it uses the ribbon the explorer
                // was built with.
                ComposeWindow compose = explorer.NewMail();
                compose.Show();
                Assert.Equal(TDStrings.AttacheFile, compose.Ribbon.Control("attachFileButton2").Text);
                compose.Close();
                explorer.Close();
            });
            TDLogging.setLogging(log, false);
            // The log line carries the full four-part assembly version and the host's reported
            // version.
            Assert.Contains("*** Loaded: PriroVel " + Env.Version + " *** Outlook version: 16.0.0.0", File.ReadAllText(log));
        }

        [Fact]
        public void AttachFileUploadsPublishesAndPutsTheEnvelopeOrTheLinkIntoTheMail()
        {
            TDAddIn addIn = load();
            string one = Env.TempFile(unique("one.txt"), "first file");
            string two = Env.TempFile(unique("two.txt"), "second file");
            Ui.Run(() =>
            {
                ComposeWindow compose = new ComposeWindow(outlook, ribbon);
                compose.Show();
                StandInMailItem mail = compose.Editor.Item;

                // the ribbon's Attach File stops at the licence check, with the add-in's message
                Ui.AnswerMessageBox(DialogResult.OK);
                compose.Ribbon.Control("attachFileButton2").PerformClick();
                Assert.Equal(0, mail.Attachments.Count);

                // Sets the connection record directly with the space's id. This is what lets the
                // direct attachFile calls below run past the licence check.
                Env.Connect();
                // The first file goes as an envelope with password "pw", and the second as an
                // inline link with no password.
                answerAttachmentDialog(false, "pw");
                Assert.True(addIn.attachFile(one, one, Path.GetFileName(one), false, true));
                answerAttachmentDialog(true);
                Assert.True(addIn.attachFile(two, two, Path.GetFileName(two), true, true));

                // Only the non-inline file becomes a mail attachment; the inline one exists only
                // as a link in the body, so Single succeeds.
                StandInAttachment envelope = mail.Attachments.Cast<StandInAttachment>().Single();
                string key = TDAddIn.getAttachmentKey(envelope);
                Assert.True(TDAttachments.isValidKey(key));
                string saved = Path.Combine(sent, "envelope.html");
                envelope.SaveAsFile(saved);
                // The tests look uploads up under the local file name with "(1)" before the
                // extension.
                string one1 = Path.GetFileNameWithoutExtension(one) + "(1).txt";
                Assert.Contains(Path.GetFileName(one), File.ReadAllText(saved));
                Assert.DoesNotContain("Target-", File.ReadAllText(saved));
                // The password typed in the dialog shows on the server as a publish password on
                // the enveloped file.
                Assert.True((bool)Env.OnServer(one1)["publishPasswordSet"]);

                string two1 = Path.GetFileNameWithoutExtension(two) + "(1).txt";
                string url = (string)Env.OnServer(two1)["publicUrl"];
                Assert.Contains("<a href=\"" + url + "\">" + Path.GetFileName(two) + "</a>", mail.HTMLBody);
                // Splitting on "fileId" gives one more piece than there are occurrences, so
                // subtracting 1 counts the file records in the mail's list: here 2, one per
                // upload.
                Assert.Equal(2, addIn.getAssociatedAttachments(mail).getAttachmentList().Split(new[] { "fileId" }, StringSplitOptions.None).Length - 1);

                // a stored expiry past ten years opens at the cap, one under an hour at one hour
                Assert.Equal(3650, Ui.Field<NumericUpDown>(new AttachmentsForm("a", "a", "", "", 20 * 365 * 86400, false, true, false), "expireyTime").Value);
                Assert.Equal(1, Ui.Field<NumericUpDown>(new AttachmentsForm("a", "a", "", "", 0, false, true, false), "expireyTime").Value);

                // "No Secure Attachment" leaves the file to Outlook: nothing is uploaded
                Ui.Answer<AttachmentsForm>(form => Ui.Click(form, "StandardAttachmentButton"));
                // Returns false, and the server has no file under the "(1)" name derived from
                // "native.txt".
                Assert.False(addIn.attachFile(one, "", "native.txt", false, false));
                Assert.Null(Env.OnServer("native(1).txt"));
                compose.Close();
            });
        }

        [Fact]
        public void DefaultsStoredOnAMailLastOneHour()
        {
            TDAddIn addIn = load();
            Ui.Run(() =>
            {
                ComposeWindow compose = new ComposeWindow(outlook, ribbon);
                compose.Show();
                string password, title;
                int expire;
                bool inline, useForAll, standard;
                // The values contain colons, yet they round-trip even though the record tested
                // below is colon-separated.
                addIn.storeDefaults("pass:word", "title:1", 7200, false, true);
                addIn.getDefaults(out password, out title, out expire, out inline, out useForAll, out standard);
                // Five values go in, and the sixth, standard, comes back false.
                Assert.Equal(new object[] { "pass:word", "title:1", 7200, false, true, false }, new object[] { password, title, expire, inline, useForAll, standard });

                // a record past its hour is cleared, and with it the choice to use it for all files
                var property = compose.Editor.Item.UserProperties["TDDefaults"];
                // A seven-field record whose time field is one minute in the past. It is protected
                // and Base64-encoded the same way the stored value is read back.
                string expired = "7200:" + DateTime.Now.AddMinutes(-1).ToFileTimeUtc() + ":False:True:pw:t:True";
                property.Value = Convert.ToBase64String(TDUtils.protectedData(Encoding.UTF8.GetBytes(expired)));
                addIn.getDefaults(out password, out title, out expire, out inline, out useForAll, out standard);
                Assert.False(useForAll);
                Assert.False(standard);
                // Reading the stale record also empties the mail's property.
                Assert.Equal("", (string)property.Value);

                // a record with a field too many is cleared too
                property.Value = Convert.ToBase64String(TDUtils.protectedData(Encoding.UTF8.GetBytes(expired + ":extra")));
                addIn.getDefaults(out password, out title, out expire, out inline, out useForAll, out standard);
                Assert.Equal("", (string)property.Value);
                compose.Close();
            });
        }

        [Fact]
        public void OutlooksOwnAttachKeepsSmallFilesNativeOrAsksBehindTheLicenceCheck()
        {
            load();
            string small = Env.TempFile("small.txt", "small file");
            Ui.Run(() =>
            {
                ComposeWindow compose = new ComposeWindow(outlook, ribbon);
                compose.Show();
                // noShow is switched on only around storeSettings and then back off, so the Attach
                // calls below can show their dialogs.
                TDUtils.noShow = true;
                TDDefaults.storeSettings(3600, "", true, TDDefaults.DefaultAttachmentStrategy.OutlookNativeSizeLimited, true, "");
                TDUtils.noShow = false;
                // The fixed name is harmless here because nothing is uploaded; the file stays a
                // native attachment.
                compose.Editor.Attach(small);   // no question: small files stay with Outlook
                Assert.Equal(1, compose.Editor.Item.Attachments.Count);

                TDUtils.noShow = true;
                TDDefaults.storeSettings(3600, "", true, TDDefaults.DefaultAttachmentStrategy.AskIfUploadOk, false, "");
                TDUtils.noShow = false;
                // Under AskIfUploadOk the message box comes up, and after OK the file is still
                // attached natively, giving two attachments of the same name.
                Ui.AnswerMessageBox(DialogResult.OK);   // the add-in has no licensed connection
                compose.Editor.Attach(small);
                Assert.Equal(2, compose.Editor.Item.Attachments.Count);
                Assert.Equal(new[] { "small.txt", "small.txt" }, compose.Editor.Attachments.Items.Cast<string>());
                compose.Close();
            });
        }

        [Fact]
        public void RemovingAnEnvelopeDeletesItsFileAndDeletingTheDraftPurgesTheRest()
        {
            TDAddIn addIn = load();
            string one = Env.TempFile(unique("gone.txt"), "to be removed");
            string two = Env.TempFile(unique("draft.txt"), "to be purged");
            Ui.Run(() =>
            {
                ComposeWindow compose = new ComposeWindow(outlook, ribbon);
                compose.Show();
                Env.Connect();
                // The first file goes as an envelope and the second as an inline link, so the mail
                // holds exactly one attachment.
                answerAttachmentDialog(false);
                addIn.attachFile(one, one, Path.GetFileName(one), false, true);
                answerAttachmentDialog(true);
                addIn.attachFile(two, two, Path.GetFileName(two), false, true);
                string one1 = Path.GetFileNameWithoutExtension(one) + "(1).txt";
                string two1 = Path.GetFileNameWithoutExtension(two) + "(1).txt";
                Assert.NotNull(Env.OnServer(one1));

                // Refreshes the editor's list from the item, so index 0 is the envelope.
                compose.Editor.ShowItem();
                compose.Editor.Attachments.SelectedIndex = 0;
                // Removing the envelope deletes its server file and drops it from the mail's
                // attachment property. The inline file is left alone.
                compose.Editor.RemoveSelected();
                Assert.Equal(0, compose.Editor.Item.Attachments.Count);
                Assert.Null(Env.OnServer(one1));
                Assert.DoesNotContain(Path.GetFileName(one), AttachmentProperty.getAttachmentProperty(compose.Editor.Item));
                Assert.NotNull(Env.OnServer(two1));

                // Deleting the draft purges what is left on the server.
                Assert.True(compose.Editor.Item.Delete());
                Assert.Null(Env.OnServer(two1));
                compose.Close();
            });
        }

        [Fact]
        public void AnInlineReplyInTheExplorerGetsTheLinkAndItsDeletePurges()
        {
            TDAddIn addIn = load();
            string file = Env.TempFile(unique("reply.txt"), "for the inline reply");
            Ui.Run(() =>
            {
                ExplorerWindow explorer = new ExplorerWindow(outlook, ribbon);
                explorer.Show();
                MailEditor reply = explorer.StartInlineReply();
                // With no inspector open, the attach lands in the explorer's inline reply, as the
                // link in the reply's body shows.
                outlook.CurrentInspector = null;
                Env.Connect();
                answerAttachmentDialog(true);
                Assert.True(addIn.attachFile(file, file, Path.GetFileName(file), false, true));
                string uploaded = Path.GetFileNameWithoutExtension(file) + "(1).txt";
                Assert.Contains((string)Env.OnServer(uploaded)["publicUrl"], reply.Item.HTMLBody);

                Assert.True(reply.Item.Delete());
                Assert.Null(Env.OnServer(uploaded));
                explorer.CloseInlineReply();
                explorer.Close();
            });
        }

        [Fact]
        public void SendWithoutALicensedConnectionAsksWhetherToSendAnyway()
        {
            TDAddIn addIn = load();
            string file = Env.TempFile(unique("anyway.txt"), "sent anyway");
            Ui.Run(() =>
            {
                ComposeWindow compose = new ComposeWindow(outlook, ribbon);
                compose.Show();
                Env.Connect();
                answerAttachmentDialog(true);
                addIn.attachFile(file, file, Path.GetFileName(file), false, true);
                compose.Editor.ShowItem();
                compose.Editor.To.Text = "bob@example.com";

                // Both boxes are queued in the order they open; Ui answers only the first pending
                // answer. After the No, Send returns null and the item is not sent.
                Ui.AnswerMessageBox(DialogResult.OK);   // before you begin
                Ui.AnswerMessageBox(DialogResult.No);   // send anyway? no
                Assert.Null(compose.Editor.Send());
                Assert.False(compose.Editor.Item.Sent);

                Ui.AnswerMessageBox(DialogResult.OK);
                Ui.AnswerMessageBox(DialogResult.Yes);
                // After Yes, Send returns the folder holding the written message.txt and
                // message.html.
                string folder = compose.Editor.Send();
                Assert.True(compose.Editor.Item.Sent);
                Assert.Contains("To: bob@example.com", File.ReadAllText(Path.Combine(folder, "message.txt")));
                Assert.Contains(Path.GetFileName(file), File.ReadAllText(Path.Combine(folder, "message.html")));
                compose.Close();
            });
        }

        [Fact]
        public void SendCommitsKeptLinksAndEnvelopesPurgesTheRestAndComments()
        {
            TDAddIn addIn = load();
            string kept = Env.TempFile(unique("kept.txt"), "kept link");
            string dropped = Env.TempFile(unique("dropped.txt"), "link taken out");
            string enveloped = Env.TempFile(unique("env.txt"), "in an envelope");
            Ui.Run(() =>
            {
                ComposeWindow compose = new ComposeWindow(outlook, ribbon);
                compose.Show();
                StandInMailItem mail = compose.Editor.Item;
                mail.To = "bob@example.com";
                mail.Subject = "Numbers";
                Env.Connect();
                answerAttachmentDialog(true);
                addIn.attachFile(kept, kept, Path.GetFileName(kept), false, true);
                answerAttachmentDialog(true);
                // Two inline links and one envelope. The second link's URL is then cut from the
                // body, so its file no longer appears in the mail.
                addIn.attachFile(dropped, dropped, Path.GetFileName(dropped), true, true);
                answerAttachmentDialog(false);
                addIn.attachFile(enveloped, enveloped, Path.GetFileName(enveloped), false, true);
                string droppedUrl = (string)Env.OnServer(Path.GetFileNameWithoutExtension(dropped) + "(1).txt")["publicUrl"];
                mail.HTMLBody = mail.HTMLBody.Replace(droppedUrl, "");

                // ItemSent's steps after its licence check, in its order
                TDAttachments att = addIn.getAssociatedAttachments(mail);
                // These private steps are invoked by reflection in the order given above. Each
                // attachment's key is committed, then the purge runs, then the comment is added,
                // and finally the property is removed.
                bool processed = (bool)typeof(TDAddIn).GetMethod("process_inlined_attachments", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new object[] { mail, att });
                Assert.True(processed);
                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in mail.Attachments)
                    att.commitAttachment(TDAddIn.getAttachmentKey(attachment));
                att.purgeAttachments();
                typeof(TDAddIn).GetMethod("addMetadataComment", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new object[] { mail, att });
                AttachmentProperty.removeAttachmentProperty(mail);

                // Afterwards the link still in the body and the envelope carry comments, the file
                // whose link was removed is gone, and the mail has no attachment property left.
                Assert.True((bool)Env.OnServer(Path.GetFileNameWithoutExtension(kept) + "(1).txt")["hasComments"]);
                Assert.True((bool)Env.OnServer(Path.GetFileNameWithoutExtension(enveloped) + "(1).txt")["hasComments"]);
                Assert.Null(Env.OnServer(Path.GetFileNameWithoutExtension(dropped) + "(1).txt"));
                Assert.False(AttachmentProperty.hasAttachmentProperty(mail));
                compose.Close();
            });
        }
    }
}
