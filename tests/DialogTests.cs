/*
 * Covers the defaults and support dialogs, the ribbon's template, version and import-connection
 * handlers, and the install and uninstall cleanup, none of which use the server. The dialog tests
 * fill controls by name and click save, then read the results back through TDDefaults, TDLogging,
 * TDHtmlTemplate, TDConnectionInfo and the registry. Several tests write MaximumAttachmentSize
 * under OutlookPrefs first, then check that turning large files on sets it to 0 while turning them
 * off, or uninstalling, puts the earlier value back. Ribbon handlers are called directly, each
 * with a RibbonControl named after its button.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualStudio.Tools.Applications.Deployment;
using Microsoft.Win32;
using OutlookStandIn;
using Xunit;

namespace PriroVel.Tests
{
    /// <summary>The settings dialogs and ribbon jobs that need no server: jobs 10 to 15.</summary>
    public class DialogTests
    {
        /// <summary>
        /// The per-user key whose MaximumAttachmentSize the large-files setting changes and
        /// restores.
        /// </summary>
        const string OutlookPrefs = @"Software\Microsoft\Office\16.0\Outlook\Preferences";

        public DialogTests()
        {
            Env.Install();
            TDUtils.noShow = false;
        }

        [Fact]
        public void DefaultsDialogStoresItsValuesAndLiftsOutlooksSizeLimit()
        {
            // A nonzero starting limit lets the later assert tell whether saving changed it.
            using (RegistryKey prefs = Registry.CurrentUser.CreateSubKey(OutlookPrefs))
                prefs.SetValue("MaximumAttachmentSize", 20480, RegistryValueKind.DWord);

            Ui.Run(() =>
            {
                SetDefaultsForm form = new SetDefaultsForm();
                form.Show();
                // Index 1 with the value 3 is saved as 3 * 86400 seconds, so that choice counts in
                // days.
                Ui.Field<ComboBox>(form, "expireTimeComboBox").SelectedIndex = 1;
                Ui.Field<NumericUpDown>(form, "expireyTime").Value = 3;
                Ui.Field<TextBox>(form, "passwordBox").Text = "s3cret";
                Ui.Field<TextBox>(form, "linkTitle").Text = "Report";
                Ui.Field<CheckBox>(form, "inlineCheckBox").Checked = false;
                Ui.Field<RadioButton>(form, "askRadioButton").Checked = true;
                // Large files is flipped from the current default, so saving always changes it and
                // brings up the restart notice; enable keeps the new state for the registry check.
                Ui.Field<CheckBox>(form, "largeFilesCheckBox").Checked = !TDDefaults.EnableLargeFiles;
                bool enable = Ui.Field<CheckBox>(form, "largeFilesCheckBox").Checked;
                Ui.AnswerMessageBox(DialogResult.OK);   // the restart notice
                Ui.Click(form, "saveButton");
                Assert.False(form.Visible);

                Assert.Equal(3 * 86400, TDDefaults.ExpireTime);
                Assert.Equal("s3cret", TDDefaults.AttachmentPassword);
                Assert.Equal("Report", TDDefaults.DefaultTitle);
                Assert.False(TDDefaults.DefaultInlineAttachments);
                Assert.Equal(TDDefaults.DefaultAttachmentStrategy.AskIfUploadOk, TDDefaults.DefaultAttachmentHandling);
                using (RegistryKey prefs = Registry.CurrentUser.OpenSubKey(OutlookPrefs))
                    Assert.Equal(enable ? 0 : 20480, (int)prefs.GetValue("MaximumAttachmentSize"));
                using (RegistryKey key = Env.AddInRegistry())
                {
                    Assert.Equal(3 * 86400, (int)key.GetValue("ExpireTime"));
                    // the password is kept protected, never as its text
                    Assert.IsType<byte[]>(key.GetValue("AttachmentPassword"));
                }
            });
        }

        [Fact]
        public void DefaultsDialogCapsTheExpiryAtTenYears()
        {
            Ui.Run(() =>
            {
                SetDefaultsForm form = new SetDefaultsForm();
                form.Show();
                // Index 2 with the box at its maximum must still store an ExpireTime between 1
                // second and ten years of seconds.
                Ui.Field<ComboBox>(form, "expireTimeComboBox").SelectedIndex = 2;
                NumericUpDown time = Ui.Field<NumericUpDown>(form, "expireyTime");
                time.Value = time.Maximum;
                Ui.Click(form, "saveButton");
                Assert.InRange(TDDefaults.ExpireTime, 1, 10 * 365 * 86400);

                form = new SetDefaultsForm();
                // A fresh form shows ExpireTime divided by 7 * 86400, so index 2 is weeks: ten
                // years, 315360000 seconds, would show as 521.
                Assert.Equal(TDDefaults.ExpireTime / (7 * 86400), (int)Ui.Field<NumericUpDown>(form, "expireyTime").Value);
                form.Close();
            });
        }

        [Fact]
        public void LargeFilesOffRestoresTheSavedOutlookLimit()
        {
            Ui.Run(() =>
            {
                using (RegistryKey prefs = Registry.CurrentUser.CreateSubKey(OutlookPrefs))
                    prefs.SetValue("MaximumAttachmentSize", 10240, RegistryValueKind.DWord);
                // noShow is true here, so no message box has to be answered.
                TDUtils.noShow = true;
                // Off, then on: turning on saves the 10240 and sets the live limit to 0; turning
                // off again writes 10240 back.
                TDDefaults.storeSettings(3600, "", true, 2, false, "");
                TDDefaults.storeSettings(3600, "", true, 2, true, "");
                using (RegistryKey prefs = Registry.CurrentUser.OpenSubKey(OutlookPrefs))
                    Assert.Equal(0, (int)prefs.GetValue("MaximumAttachmentSize"));
                TDDefaults.storeSettings(3600, "", true, 2, false, "");
                using (RegistryKey prefs = Registry.CurrentUser.OpenSubKey(OutlookPrefs))
                    Assert.Equal(10240, (int)prefs.GetValue("MaximumAttachmentSize"));
            });
        }

        [Fact]
        public void SupportDialogSavesTheLogSetting()
        {
            string folder = Path.GetDirectoryName(Env.TempFile("x", ""));
            Ui.Run(() =>
            {
                Ui.AnswerMessageBox(DialogResult.OK);   // no connection yet: before you begin
                SupportForm form = new SupportForm();
                form.Show();
                Ui.Field<CheckBox>(form, "activateLoggingCheckBox").Checked = true;
                Ui.Field<TextBox>(form, "logPathTextBox").Text = folder;
                Ui.Field<TextBox>(form, "logNameTextBox").Text = "addin.log";
                Ui.Click(form, "saveButton");
                Assert.False(form.Visible);
            });
            string log = Path.Combine(folder, "addin.log");
            // Saving turns logging on at the chosen folder and name, and records the full path
            // under OutlookLogPath.
            Assert.True(TDLogging.isLoggingOn());
            Assert.Equal(log, TDLogging.getLogPath());
            using (RegistryKey key = Env.AddInRegistry())
                Assert.Equal(log, key.GetValue("OutlookLogPath"));
            // The logger masks the value after password= up to the next &, so only **** is written
            // and the rest of the line stays.
            TDLogging.log("login password=hunter2&next=1");
            string written = File.ReadAllText(log);
            Assert.Contains("password=****&next=1", written);
            Assert.DoesNotContain("hunter2", written);
            // Logging is switched off again with the same path once the checks are done.
            TDLogging.setLogging(log, false);
        }

        [Fact]
        public void HtmlTemplateExportImportAndReset()
        {
            Ribbon ribbon = new Ribbon();
            string exported = Path.Combine(Path.GetDirectoryName(Env.TempFile("x", "")), "template.html");
            string bad = Env.TempFile("bad.html", "<p>no link here</p>");
            string good = Env.TempFile("good.html", "<!-- mine End-Customization-Comment--><a href=\"Target-URL\">Target-Name</a>");
            Ui.Run(() =>
            {
                // Reset first, so the export writes the built-in Outlookwrapper resource whatever
                // earlier tests imported.
                ribbon.resetButton_Click(new RibbonControl("resetTemplateButton"));
                Ui.AnswerFileDialog(exported);
                ribbon.exportButton_Click(new RibbonControl("exportTemplateButton"));
                Assert.Equal(PriroVel.Properties.Resources.Outlookwrapper, File.ReadAllText(exported));

                // A file without Target-URL is refused with a message box and the template stays
                // the built-in one.
                Ui.AnswerFileDialog(bad);
                Ui.AnswerMessageBox(DialogResult.OK);   // the template lacks Target-URL
                ribbon.importButton_Click(new RibbonControl("importTemplateButton"));
                Assert.Equal(PriroVel.Properties.Resources.Outlookwrapper, TDHtmlTemplate.getHtmlTemplate());

                Ui.AnswerFileDialog(good);
                ribbon.importButton_Click(new RibbonControl("importTemplateButton"));
                // The accepted file's wrapper is the text after End-Customization-Comment-->, so
                // the leading comment is dropped.
                Assert.Equal("<a href=\"Target-URL\">Target-Name</a>", TDHtmlTemplate.getHtmlWrapper());

                ribbon.resetButton_Click(new RibbonControl("resetTemplateButton"));
                Assert.Equal(PriroVel.Properties.Resources.Outlookwrapper, TDHtmlTemplate.getHtmlTemplate());
                // After a reset the wrapper starts with a newline followed by the doctype.
                Assert.StartsWith("\n<!DOCTYPE html>", TDHtmlTemplate.getHtmlWrapper());
            });
        }

        [Fact]
        public void VersionLabelShowsTheAddInVersion()
        {
            string label = new Ribbon().getLabel(new RibbonControl("infoButton"));
            // The label shows the first three parts of the assembly version.
            Assert.Equal("Version " + typeof(TDAddIn).Assembly.GetName().Version.ToString(3), label);
        }

        [Fact]
        public void InstallRecordsTheVersionAndUninstallClearsAllButTheLibraryPath()
        {
            using (RegistryKey prefs = Registry.CurrentUser.CreateSubKey(OutlookPrefs))
                prefs.SetValue("MaximumAttachmentSize", 5120, RegistryValueKind.DWord);
            TDUtils.noShow = true;
            // Turning large files off then on saves the 5120 and leaves the live limit at 0 before
            // install.
            TDDefaults.storeSettings(3600, "", true, 2, false, "");
            TDDefaults.storeSettings(3600, "", true, 2, true, "");
            // An Update deploy records the given version in the add-in key.
            StandInHost.Deploy(new TDCleanUp(), AddInInstallationStatus.Update, "9.8.7.6");
            using (RegistryKey key = Env.AddInRegistry())
            {
                Assert.Equal("9.8.7.6", key.GetValue("Version"));
                // OutlookDLLPath is added by hand to check that uninstall keeps it.
                key.SetValue("OutlookDLLPath", "/opt/lib");
            }

            StandInHost.Deploy(new TDCleanUp(), AddInInstallationStatus.Uninstall, "9.8.7.6");

            // Uninstall leaves only OutlookDLLPath in the add-in key and writes the saved 5120
            // limit back.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Env.AddInKey))
                Assert.Equal(new[] { "OutlookDLLPath" }, key.GetValueNames());
            using (RegistryKey prefs = Registry.CurrentUser.OpenSubKey(OutlookPrefs))
                Assert.Equal(5120, (int)prefs.GetValue("MaximumAttachmentSize"));
        }

        [Fact]
        public void ImportConnectionAsksAgainAfterAWrongPassword()
        {
            TDConnectionInfo.AgentInfo info = Env.Agent();
            string file = Path.Combine(Path.GetDirectoryName(Env.TempFile("x", "")), "alice.tdsc");
            TDConnectionInfo.saveConfigFile(info, file, "file-pw");
            // The saved file must not hold the account password as text.
            Assert.DoesNotContain(Env.Password, File.ReadAllText(file));
            // The current connection is cleared, so the values asserted at the end can only come
            // from the import.
            Env.UseConnection(null);

            Ui.Run(() =>
            {
                // Every answer is queued before the click: the file, a wrong password, the error
                // box, then the right password, which the import asks for again after the error.
                Ui.AnswerFileDialog(file);
                Ui.Answer<PasswordForm>(form => { Ui.Field<TextBox>(form, "passwordTextBox").Text = "wrong"; Ui.Click(form, "continueButton"); });
                Ui.AnswerMessageBox(DialogResult.OK);   // wrong password
                Ui.Answer<PasswordForm>(form => { Ui.Field<TextBox>(form, "passwordTextBox").Text = "file-pw"; Ui.Click(form, "continueButton"); });
                new Ribbon().importConnectionButton_Click(new RibbonControl("importConnectionButton"));
                // a cancelled import keeps the connection
                Ui.AnswerFileDialog(file);
                Ui.Answer<PasswordForm>(form => Ui.Click(form, "cancelButton"));
                new Ribbon().importConnectionButton_Click(new RibbonControl("importConnectionButton"));
            });
            Assert.Equal(Env.User, TDConnectionInfo.UserName);
            Assert.Equal(Env.Password, TDConnectionInfo.UserPassword);
            Assert.Equal(Env.Space, TDConnectionInfo.SpaceName);
            Assert.Equal(Env.ServerUrl, TDConnectionInfo.server);
            // An imported connection has its password marked hidden.
            Assert.True(TDConnectionInfo.UserPasswordHidden);
        }
    }
}
