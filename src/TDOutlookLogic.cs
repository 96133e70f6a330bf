using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Drawing;
using System.Resources;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;

public class TDOutlookLib32
{
    public const string DLLName = "OutlookLib32.dll";

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sendQuery(
        [MarshalAs(UnmanagedType.LPStr)] string request,
        [MarshalAs(UnmanagedType.LPStr)] string method,
        [In] byte[] body,
        [MarshalAs(UnmanagedType.U4)] int timeout,
        [MarshalAs(UnmanagedType.U4), Out] out int status);

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sendQueryEx(
        [MarshalAs(UnmanagedType.U4)] int handle,
        [MarshalAs(UnmanagedType.LPStr)] string request,
        [MarshalAs(UnmanagedType.LPStr)] string method,
        [In] byte[] body,
        [MarshalAs(UnmanagedType.U4)] int timeout,
        [MarshalAs(UnmanagedType.U4), Out] out int status);

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void cancelQuery(
        [MarshalAs(UnmanagedType.U4)] int handle);

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int getHandle();

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void freeHandle(
        [MarshalAs(UnmanagedType.U4)] int handle);

    /// <summary>
    /// The result is a one-byte C++ bool. The debug argument goes out as a four-byte Win32 BOOL.
    /// </summary>
    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool intOutlookDLL(
        [MarshalAs(UnmanagedType.Bool)] bool debug,
        [MarshalAs(UnmanagedType.LPStr)] string log);


    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int getApiVersion();

    int version;
    int handle;
    
    public IntPtr sendQuerytoTD(
        string request,
        string method,
         byte [] body,
        int timeout,
        out int status)
       
    {
        IntPtr h;

        // Version 1 has no per-query handle, so a query sent this way cannot be cancelled.
        if (version == 1)
            return sendQuery(request, method, body, timeout, out status);

        // The handle is kept in a field while the query runs so that cancelTDQuery, called from
        // another thread, can reach it. It is freed and reset to 0 under the lock that
        // cancelTDQuery takes, so a cancel never gets a freed handle.
        handle = getHandle();
        h = sendQueryEx(handle, request, method, body, timeout, out status);
        lock (this)
        {
            freeHandle(handle);
            handle = 0;
        }
        return h;
    }

    public void cancelTDQuery()
    {
        if (version == 1)
            return;

        // This cancels only the query currently in flight. Between queries the handle is 0.
        lock (this)
            cancelQuery(handle);
    }

    public bool initDll (string log)
    {
        bool ret = false;

        // A null log turns native debugging off and passes an empty path. Any other value turns it
        // on and logs to that path.
        if (log == null)
            ret = intOutlookDLL(false, "");
        else
            ret = intOutlookDLL(true, log);

        // The version field starts at 0, so sendQuerytoTD takes the handle-based path unless this
        // sets it to 1. Any exception here, such as a missing export, selects version 1.
        try
        {
            version = getApiVersion();
        }
        catch 
        {
            // will fall-back to v1, because this code is used when the DLL is 
            // already initialized.
            version = 1;
        }


        return ret;
    }
}

/// <summary>
/// This is the 64-bit twin of TDOutlookLib32 with the same logic. Keep both classes in step.
/// </summary>
public class TDOutlookLib64
{
    public const string DLLName = "OutlookLib64.dll";

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sendQuery(
        [MarshalAs(UnmanagedType.LPStr)] string request,
        [MarshalAs(UnmanagedType.LPStr)] string method,
        [In] byte[] body,
        [MarshalAs(UnmanagedType.U4)] int timeout,
        [MarshalAs(UnmanagedType.U4), Out] out int status);

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sendQueryEx(
        [MarshalAs(UnmanagedType.U4)] int handle,
        [MarshalAs(UnmanagedType.LPStr)] string request,
        [MarshalAs(UnmanagedType.LPStr)] string method,
        [In] byte[] body,
        [MarshalAs(UnmanagedType.U4)] int timeout,
        [MarshalAs(UnmanagedType.U4), Out] out int status);

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void cancelQuery(
        [MarshalAs(UnmanagedType.U4)] int handle);

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int getHandle();

    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void freeHandle(
        [MarshalAs(UnmanagedType.U4)] int handle);


    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool intOutlookDLL(
        [MarshalAs(UnmanagedType.Bool)] bool debug,
        [MarshalAs(UnmanagedType.LPStr)] string log);


    [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int getApiVersion();

    int version;
    int handle;

    public IntPtr sendQuerytoTD(
        string request,
        string method,
         byte[] body,
        int timeout,
        out int status)

    {
        IntPtr h;

        if (version == 1)
            return sendQuery(request, method, body, timeout, out status);

        handle = getHandle();
        h = sendQueryEx(handle, request, method, body, timeout, out status);
        lock (this)
        {
            freeHandle(handle);
            handle = 0;
        }
        return h;
    }

    public void cancelTDQuery()
    {
        if (version == 1)
            return;

        lock (this)
            cancelQuery(handle);
    }

    public bool initDll(string log)
    {
        bool ret = false;

        if (log == null)
            ret = intOutlookDLL(false, "");
        else
            ret = intOutlookDLL(true, log);

        try
        {
            version = getApiVersion();
        }
        catch
        {
            // will fall-back to v1, because this code is used when the DLL is 
            // already initialized.
            version = 1;
        }
        return ret;
    }
}

/*
*      The C++ code of the BrariTor DLL will return instances of this class as
*      replacement for the HttpWebResponse instance the HttPWebRequest of C# 
*      usually returns.
*  
*      The methods have more or less the same names as used by .Net
*/
 public class LocalResponse 
{

    public int statusCode;
    public long contentLength;
    public string statusDescription;
    public byte[] body;

    public LocalResponse()
    {
        statusCode = 0;
        statusDescription = "";
        contentLength = 0;
        body = null;
    }

    public void loadReply (string reply, int status)
    {
        // A null reply throws here, because Encoding.GetBytes rejects null.
        body = System.Text.Encoding.UTF8.GetBytes(reply);
        statusCode = status;
    }

    /// <summary>
    /// Nothing to release: the response holds only a managed byte array.
    /// </summary>
    public void close()
    {

    }

    public Stream getResponseStream()
    {
        // This is null until loadReply has run. The stream is read-only over the body array.
        if (body != null)
        {
            return new MemoryStream(body, false);
        }
        return null;
    }
}


public class TDException : Exception
{
    public TDException() : base()
    {
        // The parameterless form marks the error as handled. The other form is unhandled unless
        // wasNotified is passed.
        handled = true;
    }

    public TDException(string title, string message, bool wasNotified = false) : base(message)
    {
        errorTitle = title;
        handled = wasNotified;
    }

    public string errorTitle;
    public bool handled;
}

/*
 * This namespace file implement all the stuff required to operate a local BrariTor client
 * on Windows system.
 */
namespace PriroVel
{
    /*
     * Dialog to render the "Remote Connection" dialog in the Agent mode used by the Connector.
     * It offers to load a connection file and register with the remote BrariTor client via the Agent.
     * This dialog will NOT allow to add more Spaces as the full local client.
     */
    public class AgentConnectionForm : Form
    {

        // config file
        public TDConnectionInfo.AgentInfo spaceConfig;

        private bool isRegistered;
        private TDClient backgroundConnection;     // connection to remote client (if not null: connection check is active)     
        private bool backgroundCanceled;           // true if a background connection task has been canceled
        TDClient.ConnectionStatus connectionStatus;
        bool backgroundShow;                        // save the show status flag of TDUtils before background task runs
        bool isBlocked;

        // possible actions the single button can perform
        enum ButtonAction
        {
            Do_Registration = 0,
            Do_Check_Registration = 1,
            Do_Unregister = 2
        }

        // current action of the single button 
        ButtonAction buttonAction;

        // just a flag indication the Remote client is registed with BrariTor
        public bool connectionOK()
        {
            // This depends on enum order: every status at or above AlreadyConnected counts as
            // connected.
            return connectionStatus >= TDClient.ConnectionStatus.AlreadyConnected;
        }

        // just a flag indication the Remote client is registed with BrariTor
        public bool registeredOK()
        {
            return isRegistered;
        }

        // check the current status of the BrariTor client registration of no background task is active.
        // Then update the status of all controls accordingly
        // If this funtion ends with registartion OK, the configuration data, instance of TDConnectionInfo
        // can be saved in the users secured store.
        private void updateStatus()
        {
            // Every control is first reset to its default state, then the branches below override
            // it.
            buttonAction = ButtonAction.Do_Registration;              // normal operation

            connectButton.Text = TDStrings.RegistrationButton;
            loadConnectionButton.Enabled = true;
            connectButton.Enabled = true;
            StatusInfoLabel.ForeColor = Color.Red;

            progressBar1.Visible = false;
            statusLabel.Visible = true;
            StatusInfoLabel.Visible = true;

            if (!spaceConfig.isAgentSet())
            {
                // no config data set. Until it is load - nothing else can be done here.
                StatusInfoLabel.Text = TDStrings.NoConnection;
                userTextBox.Enabled = false;
            }

            userTextBox.Enabled = false;

            // else do a registration (and check current connection status)
            StatusInfoLabel.Text = TDClient.connectionStatusText(connectionStatus);
            // The connection status decides registration here, replacing any value the background
            // task left in isRegistered.
            isRegistered = connectionStatus == TDClient.ConnectionStatus.Registered;

            // Blocked takes precedence over registered. Only Close stays usable, and the warning
            // shows on every call while blocked.
            if (isBlocked)
            {
                StatusInfoLabel.Text = TDStrings.RegistrationBlocked;
				MessageBox.Show(TDBrand.brandedString(TDStrings.BrandedRegistrationBlockedInfo), TDStrings.RegistrationBlocked, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                connectButton.Enabled = false;
                connectButton.Visible = false;
                loadConnectionButton.Enabled = false;
            }
            else if (isRegistered)
            {
                connectButton.Enabled = true;
                buttonAction = ButtonAction.Do_Unregister;              // normal operation
                connectButton.Text = TDStrings.UnregisterButton;

                StatusInfoLabel.Text = TDStrings.Registered;
                StatusInfoLabel.ForeColor = Color.Green;
                loadConnectionButton.Enabled = false;
            }
            else if (connectionStatus >= TDClient.ConnectionStatus.AlreadyConnected)
            {

                // Registration needs a non-empty user name.
                connectButton.Enabled = userTextBox.Text.Length > 0;
                buttonAction = ButtonAction.Do_Registration;              // normal operation
                connectButton.Text = TDStrings.RegistrationButton;
                userTextBox.Enabled = true;
            }
            else
            {
                // if connection error - offer to check registration again via button.
                // e.g. BrariTor client may be removed due to registration length or no conection.
                if (spaceConfig.isAgentSet() && (connectionStatus == TDClient.ConnectionStatus.NoConnection || connectionStatus == TDClient.ConnectionStatus.ConnectionError))
                {
                    MessageBox.Show(TDBrand.brandedString(TDStrings.BrandedServerConnectionError), TDStrings.ConnectionFailed, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    connectButton.Text = TDStrings.ConnectionButton;
                    buttonAction = ButtonAction.Do_Check_Registration;  // retry registration status
                    connectButton.Enabled = true;
                }
                else
                {
                    userTextBox.Enabled = spaceConfig.isAgentSet();
                    connectButton.Enabled = userTextBox.Enabled && userTextBox.Text.Length > 0;
                }
            }
            // The space name is refreshed in every branch.
            spaceName.Text = spaceConfig.spaceName;
        }

        // Class constructor for Agent mode
        public AgentConnectionForm(TDConnectionInfo.AgentInfo tdAgentInfo)
        {
            int len;
            int labelSpace;

            InitializeComponent();
            spaceConfig = tdAgentInfo;
            backgroundConnection = null;
            backgroundCanceled = false;

            isRegistered = false;

            // init the Connection Setup dialog
            if (spaceConfig.isAgentSet())
            {
                // Prefill the user name and registration flag from the stored registration.
                TDRegistration reg = new TDRegistration(ref spaceConfig);
                userTextBox.Text = reg.getName();
                isRegistered = reg.isRegistered();
            }
            else
            {
                spaceConfig.clear();
            }

            // setup texts to be show
            connectionStatus = TDClient.ConnectionStatus.InternalError;

            this.Icon = Properties.Resources.braritor;

            this.Text = TDBrand.brandedString(TDStrings.BrandedAgentConnection);
            groupBox1.Text = TDStrings.ConnectionSetup;
            statusLabel.Text = TDStrings.Status + ": ";         // Status dialog Label
            spaceNameLabel.Text = TDBrand.brandedString(TDStrings.BrandedSpace) + ": ";

            FormUtils.alignLabel(ref StatusInfoLabel, progressBar1);
            FormUtils.alignLabel(ref statusLabel, StatusInfoLabel);

            // Values start after the wider of the two labels. With designer sizes, statusLabel at
            // X=10 with width 43 and spaceNameLabel at width 72 give labelSpace 10 + 72 = 82.
            len = statusLabel.Width;
            if (spaceNameLabel.Width > len)
                len = spaceNameLabel.Width;

            labelSpace = statusLabel.Location.X + len;

            StatusInfoLabel.Location = FormUtils.setPoint(labelSpace, StatusInfoLabel.Location);
            spaceName.Location = FormUtils.setPoint(labelSpace, spaceName.Location);

            FormUtils.alignLabel(ref spaceNameLabel, spaceName);            // Space Name
            closeButton.Text = TDStrings.Close;                             // Close button
            connectButton.Text = TDStrings.RegistrationButton;              // Connect Button
            loadConnectionButton.Text = TDStrings.LoadConnectionButton;     // Load connection file

            FormUtils.setBoxLabel(TDStrings.UserLabel+": ", ref userLabel, ref userTextBox);

            // align status info
            StatusInfoLabel.Location = FormUtils.setPoint(userTextBox.Location.X + groupBox1.Location.X, StatusInfoLabel.Location);
            // When blocked, no background check is started; only the status is shown.
            isBlocked = TDRegistration.isBlocked();
            if (isBlocked)
            {
                updateStatus();
                return;
            }
            backgroundTask(false);
        }

        // Load a new configuration file given via Open Dialog
        private void loadFileButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = TDBrand.brandedString(TDStrings.BrandedOutlookConectionFile) + " (*.tdsc)|*.tdsc|All files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The loaded object must be an AgentInfo, or this cast throws. A null result keeps
                // the current config.
                TDConnectionInfo.AgentInfo tmpConfig = (TDConnectionInfo.AgentInfo)TDConnectionInfo.loadConfigFile(openFileDialog.FileName);
                if (tmpConfig != null)
                {
                    spaceConfig = tmpConfig;
                    backgroundTask(false);
                }
            }
        }

        // Close and do nothing
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // if background task is active, try to abort it.
            if (backgroundConnection != null)
            {
                // Set the flag before aborting so that DoWork and RunWorkerCompleted stop writing
                // state into a closing form.
                backgroundCanceled = true;
                backgroundConnection.abort(); // this shuld close the dialog window
            }
            Close();
        }

        // Called by the Name field of the dialog if the field content is changed
        private void textBoxModifiedChanged(object sender, EventArgs e)
        {
            connectButton.Enabled = userTextBox.Text.Length > 0;
        }


        // starts the background task for connection test or registration
        // a new instance of TDClient will be created and help in "backgroundConnection" for background task
        void backgroundTask(bool register)
        {
            // ban TDUtils from showing any error messges while do a background task
            // because any invisible and asynchron message would block the entire system
            backgroundShow = TDUtils.noShow;
            // The previous noShow value is saved so that RunWorkerCompleted, or the early return
            // below, can put it back.
            TDUtils.noShow = true;

            if (!spaceConfig.isAgentSet())
            {
                // no config data set. Until it is load - nothing else can be done here.
                connectionStatus = TDClient.ConnectionStatus.NoConnection;
                updateStatus();
                TDUtils.noShow = backgroundShow;
                return;
            }

            // Show the progress bar and lock both buttons while the task runs. This also keeps
            // RunWorkerAsync from being called while the worker is busy, which would throw.
            progressBar1.Visible = true;
            statusLabel.Visible = false;
            StatusInfoLabel.Visible = false;
            loadConnectionButton.Enabled = false;
            connectButton.Enabled = false;

            // With register true, the action set by the last updateStatus is kept (register or
            // unregister). Otherwise only a check is run.
            if (!register)
                buttonAction = ButtonAction.Do_Check_Registration;

            // A non-null backgroundConnection marks a running task. RunWorkerCompleted clears it.
            backgroundConnection = new TDClient(ref spaceConfig);
            backgroundCanceled = false;
            backgroundWorker1.RunWorkerAsync(userTextBox.Text); // start the background thread with the typed user

        }

        // if the connection was modified by the user1 (1st tiem or change): start registration
        private void connectButton_Click(object sender, EventArgs e)
        {
            backgroundTask(true);
        }

        // Background task to register the BrariTor client 
        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // This runs on the worker thread. The action chosen on the UI thread decides which
            // branch runs.
            TDRegistration reg = new TDRegistration(ref backgroundConnection);
            if (buttonAction == ButtonAction.Do_Unregister)
            {
                reg.deregister();

                // After a cancel, leave the form fields alone.
                if (!backgroundCanceled)
                {
                    connectionStatus = reg.getConStatus();   // if canceled variable may have been destroyed already
                    isRegistered = false;
                }
                return;
            }

            // first of all: check network connectivity
            if (!backgroundConnection.testConnection(ref connectionStatus) || backgroundCanceled)
                return;

            if (buttonAction == ButtonAction.Do_Registration)
            {
                // can crash if form is closed while waiting for TD client...
                if (!backgroundCanceled)
                {
                    isRegistered = reg.register((string)e.Argument);
                }
            }

            // For a check, isRegistered still holds the earlier value, so a known registration is
            // verified again.
            if (isRegistered && !backgroundCanceled)
            {
                // the registration may fail if the BrariTor client was not already registerd onlines
                // by a online BrariTor client user.
                isRegistered = reg.verifyRegistration(true);
            }
            // Read the status and block flag last, after any verification has updated them.
            connectionStatus = reg.getConStatus();
            isBlocked = reg.getIsBlocked();
        }

        // Background task complete: restore original error handling of TDUtils and update dialog
        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            TDUtils.noShow = backgroundShow;

            // With no task marked active, Close no longer tries to abort.
            backgroundConnection = null;

            // After a cancel the form is closing, so the controls are not updated.
            if(!backgroundCanceled)
                updateStatus(); // update the dialog accorrdingly
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// A clean-up of any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.closeButton = new System.Windows.Forms.Button();
            this.connectButton = new System.Windows.Forms.Button();
            this.userTextBox = new System.Windows.Forms.TextBox();
            this.userLabel = new System.Windows.Forms.Label();
            this.loadConnectionButton = new System.Windows.Forms.Button();
            this.StatusInfoLabel = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.spaceNameLabel = new System.Windows.Forms.Label();
            this.spaceName = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(243, 147);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 8;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // connectButton
            // 
            this.connectButton.Location = new System.Drawing.Point(12, 147);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(75, 23);
            this.connectButton.TabIndex = 7;
            this.connectButton.Text = "Register";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // userTextBox
            // 
            this.userTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userTextBox.Location = new System.Drawing.Point(63, 50);
            this.userTextBox.Name = "userTextBox";
            this.userTextBox.Size = new System.Drawing.Size(237, 20);
            this.userTextBox.TabIndex = 2;
            this.userTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
            // 
            // userLabel
            // 
            this.userLabel.AutoSize = true;
            this.userLabel.Location = new System.Drawing.Point(9, 57);
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(32, 13);
            this.userLabel.TabIndex = 32;
            this.userLabel.Text = "User:";
            // 
            // loadConnectionButton
            // 
            this.loadConnectionButton.Location = new System.Drawing.Point(9, 20);
            this.loadConnectionButton.Name = "loadConnectionButton";
            this.loadConnectionButton.Size = new System.Drawing.Size(162, 23);
            this.loadConnectionButton.TabIndex = 1;
            this.loadConnectionButton.Text = "Load Connection File";
            this.loadConnectionButton.UseVisualStyleBackColor = true;
            this.loadConnectionButton.Click += new System.EventHandler(this.loadFileButton_Click);
            // 
            // StatusInfoLabel
            // 
            this.StatusInfoLabel.AutoSize = true;
            this.StatusInfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StatusInfoLabel.Location = new System.Drawing.Point(90, 13);
            this.StatusInfoLabel.Name = "StatusInfoLabel";
            this.StatusInfoLabel.Size = new System.Drawing.Size(124, 13);
            this.StatusInfoLabel.TabIndex = 37;
            this.StatusInfoLabel.Text = "<connection Status>";
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusLabel.Location = new System.Drawing.Point(10, 15);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(43, 13);
            this.statusLabel.TabIndex = 35;
            this.statusLabel.Text = "Status :";
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.progressBar1.Location = new System.Drawing.Point(10, 10);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(308, 18);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 36;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // spaceNameLabel
            // 
            this.spaceNameLabel.AutoSize = true;
            this.spaceNameLabel.Location = new System.Drawing.Point(10, 35);
            this.spaceNameLabel.Name = "spaceNameLabel";
            this.spaceNameLabel.Size = new System.Drawing.Size(72, 13);
            this.spaceNameLabel.TabIndex = 38;
            this.spaceNameLabel.Text = "Space Name:";
            // 
            // spaceName
            // 
            this.spaceName.AutoSize = true;
            this.spaceName.Location = new System.Drawing.Point(90, 35);
            this.spaceName.Name = "spaceName";
            this.spaceName.Size = new System.Drawing.Size(45, 13);
            this.spaceName.TabIndex = 39;
            this.spaceName.Text = "<name>";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.groupBox1.Controls.Add(this.loadConnectionButton);
            this.groupBox1.Controls.Add(this.userTextBox);
            this.groupBox1.Controls.Add(this.userLabel);
            this.groupBox1.Location = new System.Drawing.Point(10, 55);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(308, 85);
            this.groupBox1.TabIndex = 40;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connection and Registration setup.";
            // 
            // AgentConnectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(322, 177);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.spaceName);
            this.Controls.Add(this.spaceNameLabel);
            this.Controls.Add(this.StatusInfoLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.connectButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AgentConnectionForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Remote BrariTor Connection";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Private Fields

        // Dialog box controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.TextBox userTextBox;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.Button loadConnectionButton;
        private System.Windows.Forms.Label StatusInfoLabel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Label spaceNameLabel;
        private System.Windows.Forms.Label spaceName;
        private System.Windows.Forms.GroupBox groupBox1;
        #endregion

    }
}
