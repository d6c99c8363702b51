/*
 * Runs the drive security executable from the drive root with "-update_only" on a worker task. It
 * polls every 250 ms, so a cancellation request can kill the process. Constructing an instance
 * registers it as DriveSecurityManager.CurrentDriveSecurityBgUpdater. IsCompleted and the
 * Completed event are set and raised on the worker thread once the process ends or is killed.
 * CancelUpdate signals the token and waits for that task before raising Canceled, and Dispose goes
 * through CancelUpdate before releasing the task and token source.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace USB2Cloud.DriveSecurity
{
    /// <summary>
    /// Update Drive Security at background, e.g. start Drive Security with -update_only argument
    /// </summary>
    public class DriveSecurityBackgroundUpdater : IDisposable
    {
        private readonly string _driveRootPath;
        private readonly CancellationTokenSource _cts;
        private Task _taskUpdate;
        public Task TaskUpdate
        {
            get { return _taskUpdate; }
        }

        public DriveSecurityBackgroundUpdater(string driveRootPath)
        {
            _cts = new CancellationTokenSource();
            _driveRootPath = driveRootPath;

            // register updater
            DriveSecurityManager.CurrentDriveSecurityBgUpdater = this;
        }

        /// <summary>
        /// Cancel update process
        /// </summary>
        public void CancelUpdate()
        {
            // Waiting here means the process kill and the Completed event happen before Canceled
            // is raised. Canceled is raised whether or not a running task was stopped.
            if (_taskUpdate != null && !_taskUpdate.IsCompleted)
            {
                _cts.Cancel();
                _taskUpdate.Wait(); //! do wait to dispose this task propertly for garbaging after
            }

            if (Canceled != null)
            {
                Canceled();
            }
        }
        public event Action Canceled;

        /// <summary>
        /// true if the update process has finished
        /// </summary>
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// true if it was started ( should be started only by updater )
        /// </summary>
        public bool IsRun { get; private set; }

        /// <summary>
        /// Starts Drive Security increment update as background process
        /// </summary>
        public void RunUpdateAsync()
        {
            // A cancelled run also sets IsCompleted, so after cancellation this throws as well.
            if (IsCompleted)
            {
                throw new InvalidOperationException("Drive Security was already updated.");
            }

            IsRun = true;

            Process processDriveD = null;
            // The executable path is resolved on the calling thread, before the task starts.
            var destPath = DriveSecurityManager.GetExePath(_driveRootPath);

            _taskUpdate = Task.Factory.StartNew(() =>
            {
                var psi = new ProcessStartInfo
                {
                    WorkingDirectory = _driveRootPath,
                    FileName = destPath,
                    Arguments = "-update_only",
                };

                using (processDriveD = Process.Start(psi))
                {
                    // The bounded wait means a cancellation request is noticed within about 250
                    // ms.
                    while (!_cts.IsCancellationRequested && !processDriveD.HasExited)
                    {
                        processDriveD.WaitForExit(250);
                    }

                    // A process still running at this point means the loop ended because of
                    // cancellation.
                    if (!processDriveD.HasExited)
                    {
                        // cancel updating
                        processDriveD.Kill();
                    }

                    // mark state as finished and fire completion event
                    IsCompleted = true;
                    if (Completed != null)
                    {
                        Completed();
                    }
                }
            });
        }

        public event Action Completed;

        public void Dispose()
        {
            CancelUpdate();
            if (_taskUpdate != null)
            {
                _taskUpdate.Dispose();
            }
            _cts.Dispose();
        }
    }
}
