/*
 * Runs all UI code of the tests on one background STA thread with a message loop, a hidden control
 * used as the Invoke target and a 50 ms timer. Run hands the action to that thread and waits.
 * Modal dialogs opened inside the action pump the same loop, so the timer keeps firing and drive()
 * can match them against the queued answers. Answers are queued by the Answer methods, used in
 * queue order, and removed once used. When Run ends it rethrows the action's exception or an
 * answer's, or fails if answers were left unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriroVel.Tests
{
    /// <summary>
    /// Runs test code on one WinForms thread, and answers the dialogs that code opens as a person
    /// would: each answer waits for the next shown dialog it fits, acts once, and is used up.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Created on the UI thread, so Invoke on it always runs on that thread.
        /// </summary>
        private static readonly Control invoker;
        private static readonly List<Func<Form, bool>> answers = new List<Func<Form, bool>>();
        /// <summary>
        /// Holds forms already handed to an answer, so a form gets one answer while it stays
        /// visible even if the timer ticks again inside that answer. forget() removes it once
        /// hidden, so a reused form can be answered again.
        /// </summary>
        private static readonly HashSet<Form> answered = new HashSet<Form>();
        /// <summary>
        /// Written by drive() on the UI thread and read by Run after Invoke returns.
        /// </summary>
        private static Exception answerError;

        static Ui()
        {
            // Run waits for this signal, so invoker is set before any Invoke. CreateControl forces
            // the handle that Invoke needs.
            ManualResetEvent ready = new ManualResetEvent(false);
            Control created = null;
            Thread thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) => drive();
                timer.Start();
                ready.Set();
                Application.Run();
            });
            // WinForms dialogs need an STA thread, and a background thread does not keep the test
            // process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            invoker = created;
        }

        public static void Run(Action action)
        {
            Exception error = null;
            invoker.Invoke((MethodInvoker)(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            }));
            // The action's own exception wins over an answer's.
            if (error == null)
                error = answerError;
            answerError = null;
            lock (answers)
            {
                // Leftover answers are cleared so they never reach the next Run. For example, two
                // queued answers with one used fail with "1 expected dialog(s) never opened".
                int left = answers.Count;
                answers.Clear();
                if (error == null && left > 0)
                    error = new Exception(left + " expected dialog(s) never opened");
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>The next shown form of type T gets act.</summary>
        public static void Answer<T>(Action<T> act) where T : Form
        {
            lock (answers)
                answers.Add(form => { T t = form as T; if (t == null) return false; act(t); return true; });
        }

        /// <summary>The next message box is answered with the button that gives result.</summary>
        public static void AnswerMessageBox(DialogResult result)
        {
            lock (answers)
                answers.Add(form =>
                {
                    // A button's text with its "&" removed is compared with the enum name, so
                    // "&Yes" matches DialogResult.Yes. If no button matches, First throws and
                    // drive() records the error.
                    if (form.GetType().Name != "MessageBoxForm") return false;
                    Button[] buttons = (Button[])form.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    buttons.First(b => b != null && b.Text.Replace("&", "") == result.ToString()).PerformClick();
                    return true;
                });
        }

        /// <summary>The next file dialog chooses path and confirms.</summary>
        public static void AnswerFileDialog(string path)
        {
            lock (answers)
                answers.Add(form =>
                {
                    // A file dialog is found through the form's private owner field; forms without
                    // one do not fit.
                    FieldInfo owner = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance);
                    FileDialog dialog = owner == null ? null : owner.GetValue(form) as FileDialog;
                    if (dialog == null) return false;
                    Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
                    Field<Button>(dialog, "openSaveButton").PerformClick();
                    return true;
                });
        }

        /// <summary>A private field of a form, as its designer names it.</summary>
        public static T Field<T>(object owner, string name)
        {
            // Base types are walked because GetField does not return private fields declared on a
            // base class.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static void Click(Form form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }

        /// <summary>Waits, letting the form's events run, until done or the time is up.</summary>
        public static void WaitFor(Func<bool> done, int milliseconds = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("condition not reached");
                // Lets timers and posted callbacks run while waiting on the UI thread.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static void drive()
        {
            Func<Form, bool>[] pending;
            lock (answers)
                pending = answers.ToArray();
            if (pending.Length == 0)
                return;
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!form.Visible || answered.Contains(form))
                    continue;
                // Only the first pending answer is tried. A form it does not fit stays unanswered
                // and is retried on a later tick, so answers must be queued in the order their
                // dialogs open.
                Func<Form, bool> answer = pending[0];
                // The form is marked before the answer runs, so a tick during a modal dialog that
                // the answer opens skips it.
                answered.Add(form);
                form.VisibleChanged += forget;
                bool used = false;
                try { used = answer(form); }
                catch (Exception e) { answerError = e; used = true; }
                finally
                {
                    if (!used) { answered.Remove(form); form.VisibleChanged -= forget; }
                }
                if (used)
                {
                    lock (answers) answers.Remove(answer);
                    // At most one answer per tick.
                    return;
                }
            }
        }

        private static void forget(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            // Only hiding releases the form; showing it again keeps the handler until the next
            // hide.
            if (!form.Visible)
            {
                answered.Remove(form);
                form.VisibleChanged -= forget;
            }
        }
    }
}
