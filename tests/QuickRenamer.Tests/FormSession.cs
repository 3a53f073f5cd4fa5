using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

// One window at a time: the form keeps its parsed pattern in static fields, and the start
// folder comes from the process-wide current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickRenamer.Tests
{
    /// <summary>
    /// Drives one QRIndexForm, created as Program.Main creates it, started in its own temp folder.
    /// </summary>
    sealed class FormSession : IDisposable
    {
        public readonly string Folder;
        public readonly QRIndexForm Form;

        /// <summary>Captions of the message boxes that the start showed.</summary>
        public readonly List<string> Captions;

        /// <summary>Starts the form in a new temp folder holding these files.</summary>
        public static FormSession With(params string[] files) =>
            new FormSession(Fill(Path.Combine(Path.GetTempPath(), "qr-" + Guid.NewGuid().ToString("N")), files));

        FormSession(string folder)
        {
            Folder = folder;
            Environment.CurrentDirectory = folder;
            Type program = typeof(QRIndexForm).Assembly.GetType("QuickRenamer.Program");
            Form = new QRIndexForm(program.GetField("APP_NAME").GetValue(null) + " "
                + RuntimeEnvironment.GetSystemVersion() + "-" + program.GetField("APP_VERSION").GetValue(null));
            Captions = Answer(Form.Show);
        }

        /// <summary>Creates the folder with these files, each holding its own name.</summary>
        public static string Fill(string folder, params string[] files)
        {
            Directory.CreateDirectory(folder);
            foreach (string file in files)
                File.WriteAllText(Path.Combine(folder, file), file);
            return folder;
        }

        public static string[] Names(string folder) =>
            Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        public T Find<T>(string name) where T : Control => (T)Form.Controls.Find(name, true)[0];

        public string Tip(string name) =>
            ((ToolTip)typeof(QRIndexForm).GetField("toolTip", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Form)).GetToolTip(Find<Control>(name));

        /// <summary>Focuses the pattern box and types the pattern into it.</summary>
        public void Type(string pattern)
        {
            RichTextBox box = Find<RichTextBox>("TextBoxUserPattern");
            box.Focus();
            box.Text = pattern;
        }

        public List<string> Start(params DialogResult[] answers) =>
            Answer(Find<Button>("BtnStart").PerformClick, answers);

        /// <summary>Calls validateInputFolder or validateOutputFolder, as a folder dialog's OK does.</summary>
        public List<string> Choose(string method, string folder, params DialogResult[] answers) =>
            Answer(() => typeof(QRIndexForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Form, new object[] { folder }), answers);

        /// <summary>
        /// Runs the action, answering each message box it opens with the next answer (No when
        /// none is left), and returns the boxes' captions.
        /// </summary>
        static List<string> Answer(Action action, params DialogResult[] answers)
        {
            var captions = new List<string>();
            var queue = new Queue<DialogResult>(answers);
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        captions.Add(box.Text);
                        box.DialogResult = queue.Count > 0 ? queue.Dequeue() : DialogResult.No;
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
