/*
 * Drives the agent setup, agent connection and local connection dialogs and TDRegistration against
 * a server that refuses a licence, so a correct login ends in a licence error rather than success.
 * Forms are shown and worked through Ui helpers: fields are filled and buttons clicked by control
 * name. Dialogs the code will open, such as file pickers, password or PIN forms and message boxes,
 * are answered in advance before the call that raises them. waitForStatus holds each read of the
 * status label until the progress bar is hidden. The constructor forgets any registration, so a
 * test starts unregistered unless it writes a record with storeRegistration.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PriroVel.Tests
{
    /// <summary>The connection, export and registration dialogs against the server stand-in
    /// (jobs 7 to 9), and registration behind the licence check.</summary>
    public class ConnectionTests
    {
        public ConnectionTests()
        {
            Env.Install();
            OutlookStandIn.StandInHost.EnsureMachineGuid();
            // False, so the message boxes appear and are answered through Ui.AnswerMessageBox.
            TDUtils.noShow = false;
            Env.ForgetRegistration();
        }

        static void waitForStatus(Form form)
        {
            // Blocks until progressBar1 is hidden; every read of StatusInfoLabel in these tests
            // comes after this wait.
            Ui.WaitFor(() => !Ui.Field<ProgressBar>(form, "progressBar1").Visible);
        }

        static void typePassword(Form form, string password)
        {
            // OTPForm names its box pinTextBox and PasswordForm names it passwordTextBox; both go
            // on through continueButton, so one helper answers either.
            TextBox box = Ui.Field<TextBox>(form, form is OTPForm ? "pinTextBox" : "passwordTextBox");
            box.Text = password;
            Ui.Click(form, "continueButton");
        }

        [Fact]
        public void ExportTestsTheAgentAndSavesAFileTheAgentDialogLoads()
        {
            // Env.TempFile is called only to learn the temp folder; the export file is placed
            // beside it.
            string file = Path.Combine(Path.GetDirectoryName(Env.TempFile("x", "")), "export.tdsc");
            Ui.Run(() =>
            {
                AgentConnectionSetupForm setup = new AgentConnectionSetupForm(new TDConnectionInfo.AgentInfo());
                setup.Show();
                Ui.Field<TextBox>(setup, "serverTextBox").Text = Env.ServerUrl;
                Ui.Field<TextBox>(setup, "userTextBox").Text = Env.User;
                Ui.Field<TextBox>(setup, "passwordTextBox").Text = "wrong";
                Ui.Click(setup, "testButton");
                waitForStatus(setup);
                // A wrong password yields BadUserPasswd, while the right one below yields the
                // licence error, which shows the login itself was accepted.
                Assert.Equal(TDStrings.BadUserPasswd, Ui.Field<Label>(setup, "StatusInfoLabel").Text);

                Ui.Field<TextBox>(setup, "passwordTextBox").Text = Env.Password;
                Ui.Click(setup, "testButton");
                waitForStatus(setup);
                Assert.Equal(TDStrings.LicenseErrorMessage, Ui.Field<Label>(setup, "StatusInfoLabel").Text);
                Assert.False(setup.connectionOK());

                // setPasswordTextBox protects the saved file; the same "file-pw" is typed later to
                // load it.
                Ui.Field<TextBox>(setup, "setPasswordTextBox").Text = "file-pw";
                // The save dialog's answer is queued before the click that opens it.
                Ui.AnswerFileDialog(file);
                Ui.Click(setup, "saveButton");
                setup.Close();

                AgentConnectionForm agent = new AgentConnectionForm(new TDConnectionInfo.AgentInfo());
                agent.Show();
                // Opened with an empty AgentInfo, the form runs a check at once, and that check
                // ends at NoConnection.
                waitForStatus(agent);
                Assert.Equal(TDStrings.NoConnection, Ui.Field<Label>(agent, "StatusInfoLabel").Text);
                Assert.False(TDUtils.noShow);   // messages are shown again after the check
                Ui.AnswerFileDialog(file);
                // The file picker and the password prompt are both queued before the load click,
                // in the order the load opens them.
                Ui.Answer<PasswordForm>(form => typePassword(form, "file-pw"));
                Ui.Click(agent, "loadConnectionButton");
                waitForStatus(agent);
                // Loading the file fills spaceConfig and the space label, and the check that
                // follows still meets the licence refusal.
                Assert.Equal(Env.User, agent.spaceConfig.user);
                Assert.Equal(Env.Space, Ui.Field<Label>(agent, "spaceName").Text);
                // the server refuses a licence, so the connection is not accepted
                Assert.Equal(TDStrings.LicenseErrorMessage, Ui.Field<Label>(agent, "StatusInfoLabel").Text);
                Assert.False(agent.connectionOK());
                agent.Close();
            });
        }

        [Fact]
        public void RegistrationWithATypedPasswordChecksItThenMeetsTheLicenceRefusal()
        {
            TDConnectionInfo.AgentInfo info = Env.Agent();
            TDClient client = new TDClient(ref info);
            TDRegistration registration = new TDRegistration(ref client);
            Ui.Run(() =>
            {
                // First attempt: a wrong password ends with state BadPassword.
                Ui.Answer<PasswordForm>(form => typePassword(form, "wrong"));
                Assert.False(registration.register(Env.User));
                Assert.Equal(TDRegistration.RegistrationState.BadPassword, registration.getState());

                // Second attempt: the right password passes, the licence refusal's message box is
                // acknowledged, and the state becomes NoLicense while wasRegistered stays false.
                Ui.Answer<PasswordForm>(form => typePassword(form, Env.Password));
                Ui.AnswerMessageBox(DialogResult.OK);   // no licence
                Assert.False(registration.register(Env.User));
                Assert.Equal(TDRegistration.RegistrationState.NoLicense, registration.getState());
                Assert.False(TDRegistration.wasRegistered());
            });
        }

        [Fact]
        public void RegistrationWithAnEmailedPin()
        {
            TDConnectionInfo.AgentInfo info = Env.Agent();
            TDClient client = new TDClient(ref info);
            TDRegistration registration = new TDRegistration(ref client);
            TDClient.ConnectionStatus status = TDClient.ConnectionStatus.InternalError;
            Ui.Run(() =>
            {
                // the test learns the server's API version, and with it that PINs are emailed
                Assert.False(client.testConnection(ref status, true));
                Assert.Equal(TDClient.ConnectionStatus.InvalidLicense, status);

                // A wrong PIN is refused as BadPassword, just as a wrong password is.
                Ui.Answer<OTPForm>(form => typePassword(form, "000000"));
                Assert.False(registration.register(Env.User));
                Assert.Equal(TDRegistration.RegistrationState.BadPassword, registration.getState());

                Ui.Answer<OTPForm>(form =>
                {
                    // The PIN is read from ServerData/mail/<user>.txt, taking the trimmed text
                    // after the last colon.
                    string mail = File.ReadAllText(Path.Combine(Env.ServerData, "mail", Env.User + ".txt"));
                    typePassword(form, mail.Substring(mail.LastIndexOf(':') + 1).Trim());
                });
                Ui.AnswerMessageBox(DialogResult.OK);   // no licence
                Assert.False(registration.register(Env.User));
                Assert.Equal(TDRegistration.RegistrationState.NoLicense, registration.getState());
            });
        }

        /// <summary>
        /// Writes a registration record as JSON into the protected RegistrationInfo value, so a
        /// test can set the state, the count of new registrations and the end of their window
        /// without the server. windowEnd is stored as Ticks. For example, state 0 with count 2 and
        /// an end 20 hours ahead makes isBlocked true, while the same record with an end an hour
        /// past makes it false.
        /// </summary>
        static void storeRegistration(int state, int count, DateTime windowEnd)
        {
            string record = "{\"deviceid\":42,\"newRegCount\":" + count + ",\"newRegDate\":" + windowEnd.Ticks + ",\"registrationState\":" + state
                + ",\"shadowkey\":\"shadow\",\"user\":\"" + Env.User + "\",\"version\":\"" + Env.Version + "\"}";
            using (var key = Env.AddInRegistry())
                TDUtils.storeProtectedKey(key, "RegistrationInfo", record);
        }

        [Fact]
        public void UnregisterClearsAStoredRegistration()
        {
            storeRegistration(1, 1, DateTime.Now.AddHours(20));
            TDConnectionInfo.AgentInfo info = Env.Agent();
            // This TDRegistration reads the record stored above, so it reports registered and
            // returns the stored user name.
            TDRegistration registration = new TDRegistration(ref info);
            Assert.True(registration.isRegistered());
            Assert.Equal(Env.User, registration.getName());

            // deregister clears the record, so both the instance check and the static
            // wasRegistered turn false.
            Assert.True(registration.deregister());

            Assert.False(registration.isRegistered());
            Assert.False(TDRegistration.wasRegistered());
        }

        [Fact]
        public void AgentDialogIsBlockedAfterTwoRegistrationsInADay()
        {
            storeRegistration(0, 2, DateTime.Now.AddHours(20));
            Assert.True(TDRegistration.isBlocked());
            Ui.Run(() =>
            {
                // The block notice is queued before the form is built or shown.
                Ui.AnswerMessageBox(DialogResult.OK);   // registration blocked
                AgentConnectionForm agent = new AgentConnectionForm(Env.Agent());
                agent.Show();
                Assert.Equal(TDStrings.RegistrationBlocked, Ui.Field<Label>(agent, "StatusInfoLabel").Text);
                // While blocked, the status names the block and connectButton is hidden.
                Assert.False(Ui.Field<Button>(agent, "connectButton").Visible);
                agent.Close();
            });
            // Same count, but with the window already over, so the block lifts.
            storeRegistration(0, 2, DateTime.Now.AddHours(-1));
            Assert.False(TDRegistration.isBlocked());
        }

        [Fact]
        public void LocalConnectionGoesThroughTheNativeLibrary()
        {
            Ui.Run(() =>
            {
                // Only space name and user are typed, with no server or password; the log path
                // shown is ServerData with any trailing slash removed, plus /logs.
                ClientConnectionForm local = new ClientConnectionForm(new TDConnectionInfo.AgentInfo());
                local.Show();
                Ui.Field<TextBox>(local, "spaceNameTextBox").Text = Env.Space;
                Ui.Field<TextBox>(local, "userTextBox").Text = Env.User;
                Ui.Click(local, "testButton");
                waitForStatus(local);
                Assert.Equal(TDStrings.LicenseErrorMessage, Ui.Field<Label>(local, "StatusInfoLabel").Text);
                Assert.Equal(Env.ServerData.TrimEnd('/') + "/logs", Ui.Field<Label>(local, "logPathValue").Text);
                // Connecting meets the same licence refusal as testing, leaving both connectionOK
                // and registeredOK false.
                Ui.Click(local, "connectButton");
                waitForStatus(local);
                Assert.Equal(TDStrings.LicenseErrorMessage, Ui.Field<Label>(local, "StatusInfoLabel").Text);
                Assert.False(local.connectionOK());
                Assert.False(local.registeredOK());

                Env.WithoutLocalClient(() =>
                {
                    Ui.Click(local, "testButton");
                    waitForStatus(local);
                    // With the local client gone, the same test reports NoConnection instead of
                    // the licence error.
                    Assert.Equal(TDStrings.NoConnection, Ui.Field<Label>(local, "StatusInfoLabel").Text);
                });
                local.Close();
            });
        }
    }
}
