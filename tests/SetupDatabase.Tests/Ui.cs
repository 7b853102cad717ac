using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SetupDatabase.Tests
{
    /// <summary>
    /// Drives the program's windows as a user would: while an action runs on this thread, each
    /// dialog that opens is handed, in turn, to the next handler, which reads and answers it.
    /// </summary>
    public static class Ui
    {
        public static T Field<T>(object form, string name)
        {
            var type = form.GetType();
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) == null) type = type.BaseType;
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).GetValue(form);
        }

        public static void Call(object form, string method, params object[] args)
        {
            var type = form.GetType();
            while (type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) == null) type = type.BaseType;
            type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).Invoke(form, args);
        }

        /// <summary>The text of a message box.</summary>
        public static string Text(Form box)
        {
            var field = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field != null ? (string)field.GetValue(box) : box.Text;
        }

        public static void Click(Form dialog, string buttonText) =>
            All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == buttonText).PerformClick();

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>Runs the action; returns the dialogs seen as "caption: text".</summary>
        public static List<string> Drive(Action action, params Action<Form>[] handlers)
        {
            var seen = new List<string>();
            var handled = new HashSet<Form>();
            int next = 0;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Progress windows close by themselves; nobody answers them.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !handled.Contains(f) && !f.Text.StartsWith("Progress"));
                if (dialog == null) return;
                handled.Add(dialog);
                seen.Add(dialog.Text + ": " + Text(dialog));
                // Answered after this tick returns, so a dialog that the answer opens is seen too.
                var handler = next < handlers.Length ? handlers[next++] : (Action<Form>)(f => f.Close());
                dialog.BeginInvoke(new Action(() => handler(dialog)));
            };
            timer.Start();
            try
            {
                action();
                var until = DateTime.Now.AddSeconds(60);
                while (next < handlers.Length && DateTime.Now < until)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
            }
            finally { timer.Dispose(); }
            return seen;
        }
    }
}
