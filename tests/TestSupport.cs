using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using USB2Cloud.Removable;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USB2Cloud.Tests
{
    /// <summary>
    /// A folder named by a drive letter in the working directory: under Mono the code's root for
    /// letter Q ("Q" + volume separator + directory separator) is the relative path "Q/".
    /// </summary>
    public sealed class DriveFolder : IDisposable
    {
        public readonly char Letter;
        public readonly string RootPath;

        public DriveFolder(char letter)
        {
            Letter = letter;
            RootPath = letter.ToString() + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar;
            if (Directory.Exists(RootPath))
                Directory.Delete(RootPath, true);
            Directory.CreateDirectory(RootPath);
        }

        public string PutStandInApp(string relativePath)
        {
            string path = Path.Combine(RootPath, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(StandIn.ExePath, path, true);
            return path;
        }

        public void Dispose()
        {
            try { Directory.Delete(RootPath, true); } catch (IOException) { }
        }
    }

    public static class StandIn
    {
        public static readonly string ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInApp.exe");

        /// <summary>
        /// The lines the stand-in app logged when started as that file, waiting for them to come.
        /// </summary>
        public static string[] WaitForLog(string exePath)
        {
            string log = Path.ChangeExtension(exePath, ".log");
            for (int i = 0; i < 150 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }
    }

    /// <summary>
    /// Stands in for the removable-drive scan, which finds no device on this machine.
    /// </summary>
    public class FolderUSBManager : USBManager
    {
        private readonly IDictionary<string, string> _drives;

        public FolderUSBManager(IDictionary<string, string> drives)
        {
            _drives = drives;
        }

        public override IDictionary<string, string> GetSupportedDrives()
        {
            return new Dictionary<string, string>(_drives);
        }
    }

    public static class FormRunner
    {
        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Runs the form's message loop on its own thread until the condition holds (or 60 s pass),
        /// then runs the check on that thread and closes the form.
        /// </summary>
        public static void Run(Form form, Func<bool> until, Action check)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                var deadline = DateTime.Now.AddSeconds(60);
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    if (!until() && DateTime.Now < deadline)
                        return;
                    timer.Stop();
                    try { check(); } catch (Exception ex) { error = ex; }
                    form.Close();
                };
                form.Shown += (s, e) => timer.Start();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception("Form check failed", error);
        }
    }
}

namespace USB2Cloud.Tests
{
    using System.Collections.Concurrent;
    using System.Globalization;
    using USB2Cloud.AppUpdateRoutines;
    using USB2Cloud.Utils;

    public class ListLogger : ILog
    {
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public void Log(string message) { Lines.Enqueue(message); }
        public void Log(string format, params object[] args) { Lines.Enqueue(string.Format(format, args)); }
        public void Log(Exception ex) { Lines.Enqueue(ex.ToString()); }
    }

    /// <summary>
    /// What the calling app hands the update manager: a form that takes its callbacks, a tray and
    /// a way to end. Each records what it was told.
    /// </summary>
    public class RecordingCaller : IAppUpdateCheckingForm, IAppUpdateCallingForm, IAppTrayNotifier, IAppExitFunctionality
    {
        public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();

        public object Invoke(Delegate method, params object[] args) { return method.DynamicInvoke(args); }
        public CultureInfo LanguageCultureInfo => CultureInfo.InvariantCulture;
        public void UpdateCheckStarted() { Calls.Add("UpdateCheckStarted"); }
        public void UpdateCheckCompleted(bool newerVersionAvailable) { Calls.Add("UpdateCheckCompleted " + newerVersionAvailable); }
        public void AppUpdateStarted() { Calls.Add("AppUpdateStarted"); }
        public void AppUpdateStatusMessage(string statusMessage) { }
        public void AppUpdateProgress(int progress) { }
        public void AppUpdateNotCompleted(string message) { Calls.Add("AppUpdateNotCompleted " + message); }
        public void AppUpdateCompleted() { Calls.Add("AppUpdateCompleted"); }
        public void ShowGeneralNotification(string message, bool isError) { Calls.Add("Notification " + message); }
        public void ShowGeneralNotificationLongerTimeout(string message, bool isError) { Calls.Add("Notification " + message); }
        public void AppExit() { Calls.Add("AppExit"); }

        public string Next()
        {
            string call;
            return Calls.TryTake(out call, 30000) ? call : "(nothing within 30 s)";
        }
    }
}
