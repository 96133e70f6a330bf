/*
 * Connects the add-in to Outlook's events. The constructor hooks new inspectors, item sending and
 * the active explorer. mailItemWrapper.resetMailItem moves one wrapper's item-level handlers from
 * one mail item to the next, always unhooking the old item first, so calling it again with the
 * same item leaves a single subscription per event.
 */
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PriroVel
{
    internal partial class EventHandling
    {
        private TDAddIn tdAddin;

        /// <summary>
        /// Hooks Outlook's new compose windows, its sending of items, and the inline replies of
        /// the active explorer.
        /// </summary>
        public EventHandling(TDAddIn addIn)
        {
            tdAddin = addIn;
            my_inspectors = new List<InspectorWrapper>();
            // Held in a field, so the collection whose NewInspector event is hooked stays
            // referenced while this object lives.
            inspectors = addIn.Application.Inspectors;
            inspectors.NewInspector += newInspector;
            addIn.Application.ItemSend += Application_ItemSent;
            Outlook.Explorer explorer = addIn.Application.ActiveExplorer();
            // ActiveExplorer returns null when Outlook runs without an explorer window;
            // explorerWrapper is then left unset.
            if (explorer != null)
                explorerWrapper = new ExplorerWrapper(explorer);
        }

        internal partial class mailItemWrapper
        {
            /// <summary>
            /// Moves the attachment, delete and send hooks from the current item to newItem; null
            /// only unhooks.
            /// </summary>
            public void resetMailItem(Outlook.MailItem newItem)
            {
                if (mailItem != null)
                {
                    // MailItem has both a Send method and a Send event, so the events are reached
                    // through the ItemEvents_10_Event interface.
                    Outlook.ItemEvents_10_Event events = mailItem;
                    events.BeforeAttachmentAdd -= handleBeforeAttachmentAdd;
                    events.AttachmentAdd -= handleAttachmentAdd;
                    events.AttachmentRemove -= handleAttachmentRemove;
                    events.BeforeDelete -= handleDelete;
                    events.Send -= handleSend;
                }
                mailItem = newItem;
                if (mailItem != null)
                {
                    Outlook.ItemEvents_10_Event events = mailItem;
                    events.BeforeAttachmentAdd += handleBeforeAttachmentAdd;
                    events.AttachmentAdd += handleAttachmentAdd;
                    events.AttachmentRemove += handleAttachmentRemove;
                    events.BeforeDelete += handleDelete;
                    events.Send += handleSend;
                }
            }
        }
    }
}
