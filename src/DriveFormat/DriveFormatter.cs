/*
 * Reformats a removable drive by running format.com with no window, answering its opening prompt
 * and collecting its output to report failures.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace USB2Cloud.DriveFormat
{
    public static class DriveFormatter
    {
        /// <summary>
        /// Quick-formats a ready removable drive with the system's format command, keeping its file
        /// system and label. False, with the reason, otherwise.
        /// </summary>
        public static bool FormatRemovableDrive(DriveInfo driveInfo, out string error)
        {
            try
            {
                if (driveInfo.DriveType != DriveType.Removable || !driveInfo.IsReady)
                {
                    error = string.Format("{0} is not a ready removable drive", driveInfo.Name);
                    return false;
                }

                // The arguments are built from the drive's current properties: drive E:\ with
                // FAT32 and label DATA gives "E: /FS:FAT32 /V:DATA /Q /Y", where /Q asks for a
                // quick format and /Y skips confirmation.
                string arguments = string.Format("{0} /FS:{1} /V:{2} /Q /Y", driveInfo.Name.TrimEnd('\\'), driveInfo.DriveFormat, driveInfo.VolumeLabel);
                var psi = new ProcessStartInfo("format.com", arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                using (var process = Process.Start(psi))
                {
                    // format asks to press ENTER before it starts
                    process.StandardInput.WriteLine();
                    // The output is read to the end before waiting, so the process cannot block on
                    // a full output pipe while this thread waits for it to exit.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // On success, error is an empty string; otherwise it holds the exit code and
                    // the trimmed output.
                    error = process.ExitCode == 0 ? "" : string.Format("format exited with {0}: {1}", process.ExitCode, output.Trim());
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
