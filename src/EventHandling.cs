/*
 * Connects the add-in to mail windows. Each opened inspector that shows a mail item gets an
 * InspectorWrapper, inline replies in the explorer share one mailItemWrapper, and sending a mail
 * asks the add-in whether to cancel. mailItemWrapper's handlers take over by-value attachments and
 * pass the file to TDAddIn.LoadedTDAddIn.attachFile. When it accepts, they cancel or delete
 * Outlook's own attachment. An attachment is handled before it is added where possible, and
 * otherwise after it is added, from a saved temp copy; wasHandled tells the after-add handler
 * which case ran.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace PriroVel
{
    internal partial class EventHandling
    {
		private Microsoft.Office.Interop.Outlook.Inspectors inspectors;
		/// <summary>
		/// Static so that the static removeFromList can reach it from the nested InspectorWrapper.
		/// Holding each wrapper here keeps it and its Close subscription reachable until the
		/// inspector closes.
		/// </summary>
		private static List<InspectorWrapper> my_inspectors;
		private ExplorerWrapper explorerWrapper;

        static private void removeFromList(InspectorWrapper wrapper)
		{
			my_inspectors.Remove(wrapper);
		}

        private void newInspector(Microsoft.Office.Interop.Outlook.Inspector inspector)
		{
			// The as-cast gives null for anything but a mail item, and such inspectors get no
			// wrapper.
			Microsoft.Office.Interop.Outlook.MailItem mailItem = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;

			if (mailItem != null)
			{
				try
				{
					my_inspectors.Add(new InspectorWrapper(inspector, mailItem));
				}
				catch (Exception e)
				{
					// A wrapper whose constructor throws is reported and is not added to the list.
					TDUtils.showMessage(e.ToString(), "Exception", MessageBoxIcon.Hand);
				}
			}
		}

		private void Application_ItemSent(Object Item, ref bool Cancel)
		{
			// Cleared first so that non-mail items are never cancelled; for a mail item, the
			// add-in's ItemSent result decides.
			Cancel = false;
			if (Item is Microsoft.Office.Interop.Outlook.MailItem)
			{
				Microsoft.Office.Interop.Outlook.MailItem mailItem = Item as Microsoft.Office.Interop.Outlook.MailItem;
				Cancel = tdAddin.ItemSent(mailItem);
			}

		}

		internal partial class mailItemWrapper
		{
			Microsoft.Office.Interop.Outlook.MailItem mailItem;
			String[] droppedFiles = null;
			/// <summary>
			/// Time until which a new attachment counts as part of the same batch. It is set to now
			/// plus three seconds after each accepted attachment, and starts at construction time,
			/// so the first attachment falls outside the window.
			/// </summary>
			DateTime lastAttachment;
			/// <summary>
			/// Display names accepted in the current batch, used only for rich-text mails to skip
			/// repeats.
			/// </summary>
			List<String> lastFile;
			bool wasSent;
			/// <summary>
			/// Set by handleBeforeAttachmentAdd. True means the attachment was already processed
			/// before adding, so handleAttachmentAdd skips it.
			/// </summary>
			bool wasHandled;

			public mailItemWrapper(Microsoft.Office.Interop.Outlook.MailItem mailItem)
			{
                String logMessage = "new mailItemWrapper";
                if (mailItem == null)
                {
                    logMessage += "(Nullable)";
                }
                else
                {
                    logMessage += "mailItem";
                }
                TDLogging.log(logMessage);
                droppedFiles = null;
				resetMailItem(mailItem);
				lastAttachment = System.DateTime.Now;
				lastFile = new List<string>();
				wasSent = false;
				wasHandled = false;
            }

			public void setDroppedFiles(String[] files)
			{
				droppedFiles = files;
			}

			~mailItemWrapper()
            {
                TDLogging.log("delete mailItemWrapper");
            }

			private void removeAllAttachments()
			{
				TDLogging.log("delete removeAllAttachments");
				// Purges every attachment the add-in has associated with this mail item.
				TDAddIn.LoadedTDAddIn.getAssociatedAttachments(mailItem).purgeAttachments();
			}

			private void handleDelete(Object item, ref bool cancel)
			{
				// Sent items keep their associated attachments; only unsent ones are purged on
				// delete.
				if (!mailItem.Sent)
					removeAllAttachments();
			}

			private void handleAttachmentRemove(Microsoft.Office.Interop.Outlook.Attachment attachment)
			{
				string key = TDAddIn.getAttachmentKey(attachment) ;
				// A null key means the attachment has no add-in entry, and nothing changes.
				// Otherwise the entry is deleted and the updated set is stored back for the same
				// mail item.
				if (key != null)
				{
					TDAttachments atts = TDAddIn.LoadedTDAddIn.getAssociatedAttachments(mailItem);
					atts.deleteAttchment(key, true);
					TDAddIn.LoadedTDAddIn.saveAssociatedAttachments(mailItem, atts);
				} 
			}

			private void handleSend(ref bool Cancel)
			{
				wasSent = true;
			}

			private void handleMyAttachmentAdd(Microsoft.Office.Interop.Outlook.Attachment attachment, ref bool cancel, bool alreadyAdded)
			{
				int lengthBytes = attachment.Size;
				// Skips when the add-in itself is adding an attachment. It also skips when the
				// native size-limited strategy is on, large files are enabled and the file is
				// under 20 × 1,048,576 = 20,971,520 bytes; Outlook's own attachment then stays in
				// place.
				if (TDAddIn.AddingAttachment || 
					(TDDefaults.DefaultAttachmentHandling == TDDefaults.DefaultAttachmentStrategy.OutlookNativeSizeLimited && lengthBytes < 20*1048576 && TDDefaults.EnableLargeFiles))
				{
					return;
				}
				string path = null;
				try
				{
					if (attachment.Type == Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue &&
						TDAddIn.canAddAttachment(true))
					{
						bool isRTF = mailItem.BodyFormat == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatRichText;
						bool isSend = false;
						// Inside the three-second window. For example, an attachment accepted at
						// time t sets lastAttachment to t+3s, so an attachment at t+1s is passed
						// on with isSend true, and in rich text a name already in lastFile is
						// dropped.
						if (lastAttachment > System.DateTime.Now)
						{
							isSend = true;
							if (isRTF && lastFile.Contains(attachment.DisplayName))
							{
								TDLogging.log("handleMyAttachmentAdd: Ignoring duplicate attachFile: " + attachment.DisplayName);
								if (alreadyAdded)
                                    attachment.Delete();
								cancel = true;
								return;
							}
						}
						else
						{
							if (isRTF)
                                lastFile.Clear();
						}

						// After adding, the attachment is saved to a new temp file; before adding,
						// Outlook's temporary path is used directly.
						if (alreadyAdded)
						{
                            path = Path.GetTempFileName();
                            attachment.SaveAsFile(path);
                        }
						else
						{
							path = attachment.GetTemporaryFilePath();
                        }
						TDLogging.log("handleMyAttachmentAdd: attachFile: " + attachment.DisplayName);
						// The last argument flags files of at least 20,971,520 bytes.
						if (TDAddIn.LoadedTDAddIn.attachFile(path, "", attachment.DisplayName, isSend, false, lengthBytes >= 20*1048576))
						{
							// The name is read before a delete, after which the attachment is gone.
							if (isRTF)
                                lastFile.Add(attachment.DisplayName);
							if (alreadyAdded)
                                attachment.Delete();
                            // Accepted: cancel stops the native add in the before-add case, and in
                            // the after-add case the native copy has just been deleted.
                            cancel = true;
							lastAttachment = System.DateTime.Now.AddSeconds(3);
                        }
						else
						{
							TDLogging.log("declined handleMyAttachmentAdd: attachFile: " + attachment.DisplayName);
						}
						// The temp file is removed when it is our own copy (alreadyAdded) or the
						// upload took it over (cancel). When neither holds, Outlook's temporary
						// file is left alone.
						if (alreadyAdded | cancel)
							File.Delete(path);
					}
				}
				catch (Exception e)
				{
					String internalMessage = String.Format("{0}: {1}\n\n {2}", TDStrings.UploadErrorOccurred, e.Message,
						TDStrings.loadAnyway);
					TDLogging.log(internalMessage);
					TDLogging.logStackTrace(e);
					// The temp copy of an already added attachment goes on failure too.
					if (alreadyAdded && path != null)
						File.Delete(path);
					DialogResult result = MessageBox.Show(internalMessage, TDStrings.UploadFailed, MessageBoxButtons.YesNo,
						MessageBoxIcon.Hand);
					// Choosing No cancels the attachment; Yes leaves cancel false so Outlook
					// attaches it natively.
					cancel = result == DialogResult.No;
				}
			}

            private void handleAttachmentAdd(Microsoft.Office.Interop.Outlook.Attachment attachment)
			{
				bool cancel = false;
				// Runs only for attachments that handleBeforeAttachmentAdd could not process. It
				// uses a local cancel flag, since this handler has none to set.
				if (!wasHandled)
                    handleMyAttachmentAdd(attachment, ref cancel, true);
            }

			private void handleBeforeAttachmentAdd(Microsoft.Office.Interop.Outlook.Attachment attachment, ref bool cancel)
			{
				// A zero type, or a by-value attachment with no temporary file path, cannot be
				// handled before adding, so it is left for the after-add handler.
				if (attachment.Type == 0 ||
                    (attachment.Type == Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue &&
                     attachment.GetTemporaryFilePath() == null))
                {
					String name = attachment.PathName;
						wasHandled = false;
                        TDLogging.log("handleBeforeAttachmentAdd: Outlook bug detected");
				}
				else
				{
					wasHandled = true;
					handleMyAttachmentAdd(attachment, ref cancel, false);
				}
			}
		}

		internal class ExplorerWrapper
		{
			Microsoft.Office.Interop.Outlook.Explorer explorer;
			mailItemWrapper mailItemWrapper;

			public ExplorerWrapper(Microsoft.Office.Interop.Outlook.Explorer explorer)
			{
				this.explorer = explorer;
				// One wrapper serves every inline response. It is re-pointed at the current mail
				// item, or at null when the reply closes or is not a mail item.
				mailItemWrapper = new mailItemWrapper(null);
				explorer.InlineResponse += InlineResponseEventHandler;
				explorer.InlineResponseClose += InlineResponseClose;
			}

			private void InlineResponseClose()
			{
				mailItemWrapper.resetMailItem(null);
			}

			private void InlineResponseEventHandler(Object item)
			{
				if (item is Microsoft.Office.Interop.Outlook.MailItem)
				{
					mailItemWrapper.resetMailItem(item as Microsoft.Office.Interop.Outlook.MailItem);
				}
				else
				{
					mailItemWrapper.resetMailItem(null);
				}
			}

		}

        internal class InspectorWrapper 
		{
			Microsoft.Office.Interop.Outlook.Inspector inspector;
			mailItemWrapper mailItemWrapper;

			public InspectorWrapper(Microsoft.Office.Interop.Outlook.Inspector inspector, Microsoft.Office.Interop.Outlook.MailItem mailItem)
			{
				this.inspector = inspector;
				mailItemWrapper = new mailItemWrapper(mailItem);
				((Microsoft.Office.Interop.Outlook.InspectorEvents_10_Event)inspector).Close += InspectorClose;
			}

			private void InspectorClose()
			{
				((Microsoft.Office.Interop.Outlook.InspectorEvents_10_Event)inspector).Close -= InspectorClose;
				mailItemWrapper.resetMailItem(null);
				removeFromList(this);
			}

			~InspectorWrapper()
			{
			}
		}

    }
}
