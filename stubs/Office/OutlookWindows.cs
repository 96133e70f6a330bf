// Stand-in for Outlook's windows: an explorer with the add-in's explorer ribbon and an inline
// reply, and compose windows (To, Cc, Bcc, Subject, body, attachments) with the compose ribbon and
// Outlook's own Attach File, Remove, Send and Delete. Ribbons are built from the add-in's ribbon
// XML; their labels, screentips, images and states come from the named callbacks, and a click
// calls the named callback, by reflection, as Office does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>A ribbon tab built from customUI XML, calling back into the add-in's ribbon object.</summary>
    public class RibbonBar : ToolStrip, IRibbonUI
    {
        private readonly object callbacks;
        private readonly object context;
        private readonly List<KeyValuePair<ToolStripItem, XElement>> items = new List<KeyValuePair<ToolStripItem, XElement>>();

        public RibbonBar(IRibbonExtensibility ribbon, string ribbonId, object context)
        {
            callbacks = ribbon;
            this.context = context;
            Dock = DockStyle.Top;
            ImageScalingSize = new Size(16, 16);
            string xml = ribbon.GetCustomUI(ribbonId);
            if (xml == null)
                return;
            XElement ui = XElement.Parse(xml);
            // Every group anywhere in the XML goes onto this one strip, with no tabs and no ribbon
            // layout, whereas Office places groups on the tabs the XML names.
            foreach (XElement group in ui.Descendants().Where(e => e.Name.LocalName == "group"))
            {
                Items.Add(add(new ToolStripLabel(), group));
                foreach (XElement control in group.Elements())
                    Items.Add(build(control));
                Items.Add(new ToolStripSeparator());
            }
            string onLoad = (string)ui.Attribute("onLoad");
            if (onLoad != null)
                HandleCreated += (s, e) => call(onLoad, this);
        }

        /// <summary>Raised before and after a control's onAction callback runs.</summary>
        public event Action Acting, Acted;

        /// <summary>The item with the control id of the XML.</summary>
        public ToolStripItem Control(string id)
        {
            return items.First(p => (string)p.Value.Attribute("id") == id).Key;
        }

        private ToolStripItem build(XElement control)
        {
            if (control.Name.LocalName == "menu")
            {
                ToolStripDropDownButton menu = new ToolStripDropDownButton();
                foreach (XElement child in control.Elements())
                    menu.DropDownItems.Add(child.Name.LocalName == "menu" ? buildSubMenu(child) : onAction(new ToolStripMenuItem(), child));
                return add(menu, control);
            }
            // Any element that is not a menu becomes a plain button, so controls that Office draws
            // differently, such as toggle buttons, check boxes or split buttons, all look and
            // click alike here.
            return onAction(new ToolStripButton(), control);
        }

        private ToolStripMenuItem buildSubMenu(XElement control)
        {
            ToolStripMenuItem menu = (ToolStripMenuItem)add(new ToolStripMenuItem(), control);
            foreach (XElement child in control.Elements())
                menu.DropDownItems.Add(child.Name.LocalName == "menu" ? buildSubMenu(child) : onAction(new ToolStripMenuItem(), child));
            return menu;
        }

        private ToolStripItem onAction(ToolStripItem item, XElement control)
        {
            add(item, control);
            string callback = (string)control.Attribute("onAction");
            if (callback != null)
                item.Click += (s, e) =>
                {
                    if (Acting != null) Acting();
                    call(callback, new RibbonControl((string)control.Attribute("id"), context));
                    if (Acted != null) Acted();
                };
            return item;
        }

        private ToolStripItem add(ToolStripItem item, XElement control)
        {
            item.Name = (string)control.Attribute("id");
            items.Add(new KeyValuePair<ToolStripItem, XElement>(item, control));
            refresh(item, control);
            return item;
        }

        private void refresh(ToolStripItem item, XElement control)
        {
            RibbonControl rc = new RibbonControl((string)control.Attribute("id"), context);
            item.Text = (string)ask(control, "getLabel", rc) ?? (string)control.Attribute("label") ?? item.Text;
            item.ToolTipText = (string)ask(control, "getScreentip", rc) ?? (string)control.Attribute("screentip");
            item.Image = ask(control, "getImage", rc) as Image ?? item.Image;
            object enabled = ask(control, "getEnabled", rc);
            object visible = ask(control, "getVisible", rc);
            item.Enabled = enabled == null || (bool)enabled;
            item.Visible = visible == null || (bool)visible;
        }

        private object ask(XElement control, string attribute, RibbonControl rc)
        {
            string callback = (string)control.Attribute(attribute);
            return callback == null ? null : call(callback, rc);
        }

        private object call(string callback, object argument)
        {
            // The callback is found by name among the public methods and invoked with one
            // argument, the control. Office also passes a second argument to some callbacks, such
            // as the pressed state to a toggle button's onAction.
            MethodInfo method = callbacks.GetType().GetMethod(callback);
            if (method == null)
                throw new MissingMethodException(callbacks.GetType().Name, callback);
            // Office reports a callback's exception and goes on, so does this window.
            try { return method.Invoke(callbacks, new[] { argument }); }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(callback + ": " + e.InnerException);
                return null;
            }
        }

        /// <summary>Asks every callback again; callable from any thread.</summary>
        public void Invalidate()
        {
            if (InvokeRequired)
            {
                // a closed window has nothing left to refresh
                try { BeginInvoke((MethodInvoker)Invalidate); }
                catch (InvalidOperationException) { }
                return;
            }
            foreach (KeyValuePair<ToolStripItem, XElement> pair in items)
                refresh(pair.Key, pair.Value);
        }

        public void InvalidateControl(string ControlID)
        {
            // Office refreshes only the named control; this refreshes every control on the bar.
            Invalidate();
        }
    }

    /// <summary>The fields of a mail being written, kept in step with its MailItem.</summary>
    public class MailEditor : Panel
    {
        public readonly StandInMailItem Item;
        public readonly TextBox To = new TextBox(), Cc = new TextBox(), Bcc = new TextBox(), Subject = new TextBox();
        public readonly ComboBox Format = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        public readonly TextBox Body = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
        public readonly ListBox Attachments = new ListBox { Dock = DockStyle.Bottom, Height = 80 };

        public MailEditor(StandInMailItem item)
        {
            Item = item;
            Dock = DockStyle.Fill;
            Format.Items.AddRange(new object[] { OlBodyFormat.olFormatHTML, OlBodyFormat.olFormatPlain, OlBodyFormat.olFormatRichText });
            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (var row in new[] { Tuple.Create("To:", (Control)To), Tuple.Create("Cc:", (Control)Cc), Tuple.Create("Bcc:", (Control)Bcc), Tuple.Create("Subject:", (Control)Subject), Tuple.Create("Format:", (Control)Format) })
            {
                fields.Controls.Add(new Label { Text = row.Item1, AutoSize = true, Anchor = AnchorStyles.Left });
                row.Item2.Dock = DockStyle.Fill;
                fields.Controls.Add(row.Item2);
            }
            Controls.Add(Body);
            Controls.Add(Attachments);
            Controls.Add(fields);
            Format.SelectionChangeCommitted += (s, e) => { SaveItem(); Item.BodyFormat = (OlBodyFormat)Format.SelectedItem; ShowItem(); };
            ShowItem();
        }

        /// <summary>What the person typed goes into the item, before the add-in or Outlook acts on it.</summary>
        public void SaveItem()
        {
            Item.To = To.Text;
            Item.CC = Cc.Text;
            Item.BCC = Bcc.Text;
            Item.Subject = Subject.Text;
            if (Item.BodyFormat == OlBodyFormat.olFormatHTML)
                Item.HTMLBody = Body.Text;
            else
                Item.Body = Body.Text;
        }

        /// <summary>Shows the item as it is now, after the add-in or Outlook changed it.</summary>
        public void ShowItem()
        {
            To.Text = Item.To;
            Cc.Text = Item.CC;
            Bcc.Text = Item.BCC;
            Subject.Text = Item.Subject;
            Format.SelectedItem = Item.BodyFormat;
            Body.Text = Item.BodyFormat == OlBodyFormat.olFormatHTML ? Item.HTMLBody : Item.Body;
            Attachments.Items.Clear();
            foreach (StandInAttachment attachment in Item.Attachments)
                Attachments.Items.Add(attachment.DisplayName);
        }

        /// <summary>Outlook's Attach File: a copy of each chosen file, through the item's attachment events.</summary>
        public void Attach(params string[] files)
        {
            SaveItem();
            foreach (string file in files)
                Item.Attachments.Add(file, OlAttachmentType.olByValue, Type.Missing, Path.GetFileName(file));
            ShowItem();
        }

        /// <summary>Outlook's Remove of the selected attachment.</summary>
        public void RemoveSelected()
        {
            int index = Attachments.SelectedIndex;
            if (index < 0)
                return;
            SaveItem();
            Item.Attachments.Cast<StandInAttachment>().ElementAt(index).Delete();
            ShowItem();
        }

        /// <summary>Outlook's Send; the folder the mail was written to, or null when cancelled.</summary>
        public string Send()
        {
            SaveItem();
            string folder = Item.SendMail();
            ShowItem();
            return folder;
        }

        public ToolStrip OutlookButtons(Action afterSend, Action afterDelete)
        {
            ToolStrip strip = new ToolStrip { Dock = DockStyle.Top };
            strip.Items.Add("Send", null, (s, e) =>
            {
                string folder = Send();
                if (folder != null)
                {
                    MessageBox.Show("The mail was sent; what the recipients get is in " + folder, "Sent");
                    afterSend();
                }
            });
            strip.Items.Add("Attach File...", null, (s, e) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Multiselect = true })
                    if (dialog.ShowDialog() == DialogResult.OK)
                        Attach(dialog.FileNames);
            });
            strip.Items.Add("Remove Attachment", null, (s, e) => RemoveSelected());
            strip.Items.Add("Delete", null, (s, e) => { if (Item.Delete()) afterDelete(); });
            return strip;
        }
    }

    /// <summary>A compose window: an inspector on a new mail, with the add-in's compose ribbon.</summary>
    public class ComposeWindow : Form
    {
        public readonly StandInInspector Inspector;
        public readonly MailEditor Editor;
        public readonly RibbonBar Ribbon;

        public ComposeWindow(StandInApplication application, IRibbonExtensibility ribbon)
        {
            Text = "Untitled - Message";
            Size = new Size(760, 560);
            Editor = new MailEditor(application.CreateMailItem());
            Inspector = application.OpenInspector(Editor.Item);
            Ribbon = new RibbonBar(ribbon, "Microsoft.Outlook.Mail.Compose", Inspector);
            Ribbon.Acting += Editor.SaveItem;
            Ribbon.Acted += Editor.ShowItem;
            Controls.Add(Editor);
            Controls.Add(Editor.OutlookButtons(Close, Close));
            Controls.Add(Ribbon);
            Activated += (s, e) => { application.CurrentInspector = Inspector; Editor.ShowItem(); };
            FormClosed += (s, e) => Inspector.CloseWindow();
        }
    }

    /// <summary>Outlook's main window: the add-in's explorer ribbon, New Mail and an inline reply.</summary>
    public class ExplorerWindow : Form
    {
        private readonly StandInApplication application;
        private readonly IRibbonExtensibility ribbon;
        private readonly Panel replyArea = new Panel { Dock = DockStyle.Fill };
        public readonly RibbonBar Ribbon;
        public MailEditor InlineReply { get; private set; }

        public ExplorerWindow(StandInApplication application, IRibbonExtensibility ribbon)
        {
            this.application = application;
            this.ribbon = ribbon;
            Text = "Inbox - " + application.Session.CurrentUser.AddressEntry.Address + " - Outlook";
            Size = new Size(860, 600);
            Ribbon = new RibbonBar(ribbon, "Microsoft.Outlook.Explorer", application.Explorer);
            Ribbon.Acting += () => { if (InlineReply != null) InlineReply.SaveItem(); };
            Ribbon.Acted += () => { if (InlineReply != null) InlineReply.ShowItem(); };
            ToolStrip outlook = new ToolStrip { Dock = DockStyle.Top };
            outlook.Items.Add("New Mail", null, (s, e) => NewMail().Show());
            outlook.Items.Add("Reply", null, (s, e) => StartInlineReply());
            Controls.Add(replyArea);
            Controls.Add(outlook);
            Controls.Add(Ribbon);
            Activated += (s, e) => { application.CurrentInspector = null; if (InlineReply != null) InlineReply.ShowItem(); };
        }

        public ComposeWindow NewMail()
        {
            return new ComposeWindow(application, ribbon);
        }

        /// <summary>Outlook's Reply without a new window: the reply is written inside the explorer.</summary>
        public MailEditor StartInlineReply()
        {
            CloseInlineReply();
            // The reply starts as a new, empty mail, whereas Outlook's inline reply answers the
            // selected message, with its recipients and subject filled in.
            InlineReply = new MailEditor(application.Explorer.StartInlineResponse());
            replyArea.Controls.Add(InlineReply);
            replyArea.Controls.Add(InlineReply.OutlookButtons(CloseInlineReply, CloseInlineReply));
            return InlineReply;
        }

        public void CloseInlineReply()
        {
            if (InlineReply == null)
                return;
            replyArea.Controls.Clear();
            InlineReply = null;
            application.Explorer.CloseInlineResponse();
        }
    }
}
