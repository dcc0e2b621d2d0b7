using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Shared helpers: temporary folders, reflection on private members, modal box closing.</summary>
    internal static class TestSupport
    {
        public static string OutputDir => Path.GetDirectoryName(new Uri(typeof(TestSupport).Assembly.CodeBase).LocalPath);

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fiscal-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>Runs an action on this thread and closes every message box it opens, returning their texts.</summary>
        public static List<string> CloseMessageBoxes(Action action)
        {
            var texts = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text == null) continue;
                    texts.Add((string)text.GetValue(form));
                    form.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return texts;
        }

        /// <summary>Runs a program to its end and returns its exit code and output.</summary>
        public static int Run(string file, string arguments, string workDir, out string output, string input = null)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                if (input != null) process.StandardInput.Write(input);
                process.StandardInput.Close();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    /// <summary>
    /// Each test of a class derived from this runs in a working folder of its own: the in-process
    /// stand-ins keep their devices' files there, so each test starts with new devices.
    /// </summary>
    public abstract class InNewWorkingFolder : IDisposable
    {
        private readonly string previous = Environment.CurrentDirectory;

        protected InNewWorkingFolder()
        {
            Environment.CurrentDirectory = TestSupport.NewFolder();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
        }

        /// <summary>
        /// Runs an action in another new working folder and comes back: a stand-in that opens its
        /// device there no longer holds this folder's device in memory, as a new process would not.
        /// </summary>
        protected static void InAnotherFolder(Action action)
        {
            string folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = TestSupport.NewFolder();
            try { action(); }
            finally { Environment.CurrentDirectory = folder; }
        }
    }
}
