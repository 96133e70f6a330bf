/*
 * Serves Outlook's ribbon: Office calls GetCustomUI to get the ribbon XML for a ribbon ID, then
 * Ribbon_Load hands over the IRibbonUI, which is kept in a static field while a background thread
 * reads the saved registration. The two static flags clientRegistered and agentRegistered drive
 * EnableControl; asyncLoad and connectButton_Click change them and call Invalidate so Office asks
 * for enablement again. The label, screentip and image callbacks map control IDs to localized
 * strings or resource icons, and the other click handlers open dialogs or move the HTML template
 * and connection settings to and from files. Both places that call Invalidate rely on Ribbon_Load
 * having stored the ribbon first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;


namespace PriroVel
{
	[ComVisible(true)]
	public class Ribbon : Office.IRibbonExtensibility
	{
		////////////////////////////////
		// backward support stuff...
		private static bool clientRegistered;
		/// <summary>
		/// At most one of these two flags is set by asyncLoad; connectButton_Click can later flip
		/// either one on its own.
		/// </summary>
		private static bool agentRegistered;
		/// <summary>
		/// Static, so asyncLoad and the click handlers reach the same ribbon that Ribbon_Load
		/// stored.
		/// </summary>
		private static Office.IRibbonUI ribbon = null;

		public Ribbon()
		{
		}

		/// <summary>
		/// Runs on the thread started by Ribbon_Load. It acts only if a registration exists: it
		/// loads connection info when none is held yet, sets exactly one flag according to isAgent,
		/// and invalidates the ribbon so EnableControl is called again. With no registration both
		/// flags stay false.
		/// </summary>
		private static void asyncLoad() {
			// client side settings + agent side settings
			if (TDRegistration.wasRegistered()) { // normal or agent style registration
				if (!TDConnectionInfo.haveTDInfo())
					TDConnectionInfo.loadInfo();
				if (TDConnectionInfo.isAgent) {
					agentRegistered = true;
				}
				else {
					clientRegistered = true;
				}
				ribbon.Invalidate();
			}
		}

		public Bitmap getTDIcon(Office.IRibbonControl control)
		{
			return PriroVel.Properties.Resources.braritor.ToBitmap();
		}
		public Bitmap getSettingsButton(Office.IRibbonControl control)
		{
            return PriroVel.Properties.Resources.braritor.ToBitmap();
   		}
		public Bitmap getAttachmentButton(Office.IRibbonControl control)
		{
            return PriroVel.Properties.Resources.attachment.ToBitmap();
	    }
		/// <summary>
		/// Before anything is registered every control is enabled, so either connection can be
		/// configured. After that agentButton follows agentRegistered and every other control
		/// follows clientRegistered; for example, with only the agent registered, agentButton is
		/// enabled and connectionButton is disabled.
		/// </summary>
		public bool EnableControl(Office.IRibbonControl control)
		{
			if (!clientRegistered && !agentRegistered) {
				return true;
			}
			if (control.Id == "agentButton") {
				return agentRegistered;
			}
			else {
				return clientRegistered;
			}
		}
		public void connectButton_Click(Office.IRibbonControl control)
		{
			try {
				// The status check runs before either configure call, and anything it throws is
				// reported by the catch below.
				TDAddIn.checkStatus(false);
				if (control.Id == "agentButton") {
					bool configured = TDConnectionInfo.configureAgentConnection();
					// The flag is flipped and the ribbon invalidated only when the configure
					// result differs from the current state, so an unchanged state causes no
					// redraw.
					if (configured != agentRegistered)
					{
						agentRegistered = !agentRegistered;
						ribbon.Invalidate();
					}
				}
				else {
					bool configured = TDConnectionInfo.configureLocalConnection();
					if (configured != clientRegistered)
					{
						clientRegistered = !clientRegistered;
						ribbon.Invalidate();
					}
				}
			}
			catch (System.Exception e) {
				// Any failure from the status check or the configure call is shown to the user and
				// its stack trace logged; the flags keep their previous values.
				TDUtils.showMessage(e.Message, TDStrings.BadAgentInfoCaption, MessageBoxIcon.Hand);
				TDLogging.logStackTrace(e);
			}
		}
		/// <summary>
		/// Opens modally, so this callback returns only after the dialog closes.
		/// </summary>
		public void defaultsButton_Click(Office.IRibbonControl control)
		{
            SetDefaultsForm setDefaults = new SetDefaultsForm();
            setDefaults.ShowDialog();
		}
		public void supportButton_Click(Office.IRibbonControl control)
		{
			SupportForm support = new SupportForm();
			support.ShowDialog();
		}
		public void exportConnectionButton_Click(Office.IRibbonControl control)
		{
			try {
				TDAddIn.checkStatus(false);
				// Runs only after checkStatus(false) has returned without throwing.
				TDConnectionInfo.exportConnection();
			}
			catch (System.Exception e) {
				TDUtils.showMessage(e.Message, TDStrings.BadAgentInfoCaption, MessageBoxIcon.Hand);
				TDLogging.logStackTrace(e);
			}
		}


		public void importConnectionButton_Click(Office.IRibbonControl control)
		{
			try {
				// Unlike export, no status check runs before the import.
				TDConnectionInfo.importConnection();
			}
			catch (System.Exception e) {
				TDUtils.showMessage(e.Message, TDStrings.BadAgentInfoCaption, MessageBoxIcon.Hand);
				TDLogging.logStackTrace(e);
			}
		}

		public void noopButton_Click(Office.IRibbonControl control)
		{
		}

		/// <summary>
		/// Writes the current HTML template to a user-chosen file as UTF-8 with no byte-order mark,
		/// since GetBytes adds no preamble. Nothing happens when the dialog is cancelled.
		/// </summary>
		public void exportButton_Click(Office.IRibbonControl control)
		{
			String curr = TDHtmlTemplate.getHtmlTemplate();
			SaveFileDialog saveFileDialog = new SaveFileDialog();

			saveFileDialog.Filter = TDStrings.TDHtmlTemplate + " (*.html)|*.html|All files (*.*)|*.*";
			saveFileDialog.RestoreDirectory = true;

			if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				Stream fileStream;

				if ((fileStream = saveFileDialog.OpenFile()) != null) {
					Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(curr);
					try {
						fileStream.Write(bytes, 0, bytes.Length);
					}
					finally {
						// Closed in finally so the file handle is released even when Write throws.
						fileStream.Close();
					}
				}
			}
		}

		/// <summary>
		/// Reads the whole chosen file as text and hands it to setHtmlTemplate; a read failure or a
		/// rejection from setHtmlTemplate is shown under the BadHtmlWrapper caption and logged.
		/// </summary>
		public void importButton_Click(Office.IRibbonControl control)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = TDStrings.TDHtmlTemplate + " (*.html)|*.html|All files (*.*)|*.*";
			if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				try {
					TDHtmlTemplate.setHtmlTemplate(File.ReadAllText(openFileDialog.FileName));
				}
				catch (System.Exception e) {
					TDUtils.showMessage(e.Message, TDStrings.BadHtmlWrapper, MessageBoxIcon.Hand);
					TDLogging.logStackTrace(e);
				}
			}
		}

		public void resetButton_Click(Office.IRibbonControl control)
		{
			TDHtmlTemplate.resetHtmlTemplate();
		}



		////////////////////////////////
		// standard stuff...

		#region IRibbonExtensibility Members
  
		public void noop_Click(Office.IRibbonControl control)
		{
			// do nothing, for placeholders only
		}

		public String getBrariTor(Office.IRibbonControl control) {
			return TDBrand.brandedString(TDStrings.BrandedBrariTor);
		}

		/// <summary>
		/// Entries that open a dialog or menu get "..." appended. Any ID not listed falls back to
		/// the ID itself, so an unmapped control still shows a label.
		/// </summary>
		public String getLabel(Office.IRibbonControl control)
		{
			if ((control.Id == "attachFileButton") || (control.Id == "attachFileButton2")) {
				return TDStrings.AttacheFile;
			}
			else if (control.Id == "exportConnectionButton") {
				return TDStrings.exportConnectionButton + "...";
			}
			else if (control.Id == "configureConnectionMenu") {
				return TDStrings.ConfigureConnectionMenu;
			}
			else if (control.Id == "advancedMenu") {
				return TDStrings.AdvancedMenu;
			}
			else if (control.Id == "settingsMenu") {
				return TDStrings.Settings;
			}
			else if (control.Id == "defaultsButton") {
				return TDStrings.DefaultsButton + "...";
			}
			else if (control.Id == "connectionButton") {
				return TDStrings.LocalConnectionMenu + "...";
			}
			else if (control.Id == "agentButton") {
				return TDStrings.AgentConnectionMenu + "...";
			}
			else if (control.Id == "supportButton") {
				return TDStrings.Support + "...";
			}
			else if (control.Id == "exportTemplateButton") {
				return TDStrings.ExportButton + "...";
			}
			else if (control.Id == "importTemplateButton") {
				return TDStrings.ImportButton + "...";
			}
			else if (control.Id == "resetTemplateButton") {
				return TDStrings.ResetButton;
			}
			else if (control.Id == "infoButton") {
				Version version = Assembly.GetExecutingAssembly().GetName().Version;
				return TDStrings.Version.Replace("<?>", version.ToString(3));
			}
			else {
				return control.Id;
			}
		}

		public String getScreentip(Office.IRibbonControl control)
		{
			if ((control.Id == "attachFileButton") || (control.Id == "attachFileButton2")) {
				return TDBrand.brandedString(TDStrings.BrandedAttachFileToolTip);
			}
			else if (control.Id == "importConnectionButton") {
				return TDStrings.LoadFileButtonToolTip;
			}
			else if (control.Id == "exportConnectionButton") {
				return TDStrings.ExportSettingsToolTip;
			}
			else {
				// Controls without a tip get an empty string.
				return "";
			}
		}

		public bool getVisible(Office.IRibbonControl control)
		{
			// Only a control with ID "MyButton2" is visible through this callback; every other
			// control bound to it is hidden.
			if (control.Id == "MyButton2") {
				return true;
			}
			else
				return false;
		}

		public void attachFileButton_Click(Office.IRibbonControl control)
		{
			// Nothing happens when canAddAttachment(false) returns false.
			if (TDAddIn.canAddAttachment(false)) {
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Multiselect = true;
				if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
					return;
				}
				try {
					// jj counts the files already handled, so forceDefaults is false for the first
					// file and true after it; for three files it is false, true, true.
					int jj = 0;
					foreach (String ff in openFileDialog.FileNames) {
						string displayName = Path.GetFileName(ff);
						bool forceDefaults = (jj++ > 0); // only set defaults for the first file
						TDAddIn.LoadedTDAddIn.attachFile(ff, ff, displayName, forceDefaults, true, false);
					}
				}
				catch (System.Exception t) {
					// A failure ends the loop, so the files after the failing one are not
					// attached; calls that already finished are not undone here.
					TDUtils.showMessage(String.Format("{0}: {1}", TDStrings.UploadErrorOccurred, t.Message), TDStrings.UploadFailed, MessageBoxIcon.Hand);
				}
			}
		}

		#endregion

		#region Ribbon Callbacks

		/// <summary>
		/// Returns null for any other ribbon ID, so those windows get no custom UI from this
		/// add-in.
		/// </summary>
		public string GetCustomUI(string ribbonID)
		{
			switch(ribbonID) {
			case "Microsoft.Outlook.Explorer":
				return GetResourceText("PriroVel.Ribbon.xml");
			case "Microsoft.Outlook.Mail.Compose":
				return GetResourceText("PriroVel.ComposeRibbon.xml");
			}
			return null;
		}

		/// <summary>
		/// Must run before anything calls Invalidate. The thread is a background thread, so it does
		/// not keep the process alive.
		/// </summary>
		public void Ribbon_Load(Office.IRibbonUI ribbonUI)
		{
			ribbon = ribbonUI;
			Thread thread = new Thread(asyncLoad);
			thread.IsBackground = true;
			thread.Start();
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Looks up the resource case-insensitively and reads the first match in full; returns null
		/// when no name matches.
		/// </summary>
		private static string GetResourceText(string resourceName)
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			string[] resourceNames = asm.GetManifestResourceNames();
			for (int i = 0; i < resourceNames.Length; ++i) {
				if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0) {
					using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i]))) {
						if (resourceReader != null) {
							return resourceReader.ReadToEnd();
						}
					}
				}
			}
			return null;
		}

		#endregion
	}
}
