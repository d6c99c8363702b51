/*
 * Checks a web location for a newer build of the application and installs it onto a removable
 * drive, reporting to a calling form through Invoke or, when no form is set, to an optional tray
 * notifier. The Call...Async methods store the drive root, options and caller in fields and start
 * a worker thread, which then reads those fields, so the fields must be set before each thread
 * starts. A check downloads the version XML and compares its version with the running one. It
 * keeps the parsed info in _availableVersionInfo only when that version is newer, so a later
 * update can reuse it. An update, serialized by installationLockObject, downloads the chosen zip
 * to the temp folder, cleans the drive by the chosen mode, extracts the zip into the drive root,
 * hides BIN, deletes the zip and may start the drive's launcher and exit.
 * CallUpdateExternalLauncher instead copies a launcher executable from the drive to the temp
 * folder, starts it with the given parameters and exits.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using Ionic.Zip;
using USB2Cloud.AppUpdateRoutines;
using USB2Cloud.DriveFormat;
using USB2Cloud.DriveSecurity;
using USB2Cloud.ExternalLauncher;
using USB2Cloud.Utils;
using USB2Cloud.Utils.General;
using USB2Cloud.Utils.Web;
using USB2Cloud.Utils.Xml;
using USB2Cloud.AppUpdateRoutines.Properties;
using USB2Cloud.UsageAnalytics;

namespace USB2Cloud.AppUpdate
{
    public class AppUpdateManager : IAppUpdateManager
    {
        /// <summary>
        /// Selects which of the three file names in U2CVersionInfo is downloaded;
        /// GetInstallationFileNameForInstallationType maps each value and throws for any other.
        /// </summary>
        public enum InstallationType { LightWeight, FullWoDotNet, Full }
        /// <summary>
        /// Outcome of one update run. RunAppUpdate passes the name of any failing value to usage
        /// analytics. Ok is returned both for a completed update and for a run that found no newer
        /// version.
        /// </summary>
        protected enum AppUpdateResult { Ok, CouldNotDownloadAvailableVersionInfo, CouldNotDownloadAppUpdate, CouldNotCleanAppInstallationFiles, CouldNotExtractAppUpdate, CouldNotRunLauncherToCompleteUpdate, InternalError }
        /// <summary>
        /// What RunAppUpdateInternal does once files are extracted: nothing, start the drive's
        /// launcher with no extra arguments, or start it with arguments built from the stored
        /// SilentNetAppUpdateType.
        /// </summary>
        public enum ActionAfterDriveUpdated_ { NoAction, StartDriveLauncherApp, SilentNetAppUpdate }
        /// <summary>
        /// Cleanup applied before extraction by RemoveFilesBeforeUpdating: empty BIN\BIN and delete
        /// the root launcher, delete the whole BIN folder, or format the drive while keeping a copy
        /// of BIN\config.txt.
        /// </summary>
        public enum RemoveBeforeUpdating { OnlyNetAppFiles, EntireBINFolder, FormatDrive }
        /// <summary>
        /// Passed to USB2CloudFromDriveHelper to build the launcher's command line when the action
        /// after the update is SilentNetAppUpdate.
        /// </summary>
        public enum SilentNetAppUpdateType : int { DefaultNotification, NotifyAppUpdated, NotifyDriveResetCompleted }

        /// <summary>
        /// Default base folder for the version XML and the installation zips. File names are
        /// appended directly, so the value must end with a slash. GetAppInstallationFolderUrl
        /// prefers the AppSettings entry of the same name.
        /// </summary>
        public const string AppInstallationFolderUrl = @"https://updates.example/SW_UPDATE/U2C_SD_FENNETRO_NO_AV/";
        public const string AppCurrentVersionXmlFileName = @"U2CVersionInfo.xml";

        /// <summary>
        /// Launcher executable kept in the drive root; the OnlyNetAppFiles cleanup deletes it along
        /// with the BIN\BIN contents.
        /// </summary>
        public const string U2C_Launcher_exe_fileName = @"USB-to-Cloud.exe";

        /// <summary>
        /// Relative to the drive root: Path.Combine with E:\ gives E:\BIN\BIN.
        /// </summary>
        public const string BIN_BIN_Folder = @"BIN\BIN";
        public const string BIN_Folder = @"BIN";
        public const string FolderOnDriveToSetHiddenAfterUpdate = @"BIN"; // Set hidden attribute to BIN folder after (after update BIN and all subfolders are hidden)

        /// <summary>
        /// Appended once, compared case-insensitively, to the launcher's arguments when
        /// SecureDriveUtil reports a secure drive.
        /// </summary>
        public const string RunFromSecureDriveParameter = "/SecureDrive";

        AppUpdateManager.RemoveBeforeUpdating _removeBeforeUpdating;
        string _folderToDownloadNewAppVersionFile;

        ILog _log;

        /// <summary>
        /// Set false before each download and true by installation_DownloadFileCompleted, which
        /// runs on another thread; the wait loop in DownloadInstallationVersionFromHTTPToAppFolder
        /// polls it once a second.
        /// </summary>
        bool _bDownloadCompleted;
        bool _bInstallationDownloadedSuccessfully;
        /// <summary>
        /// Progress range for the download, such as 5 to 50; installation_DownloadProgressChanged
        /// scales the WebClient percentage into it.
        /// </summary>
        int _installationDownloadingProgressStart;
        int _installationDownloadingProgressEnd;

        /// <summary>
        /// When true, an update goes ahead with whatever version the server reports, even one that
        /// is not newer; both check entry points reset it to false.
        /// </summary>
        bool _skipVersionCheckDuringUpdateCall;

        AppUpdateManager.InstallationType _installationType;

        AppUpdateManager.ActionAfterDriveUpdated_ _actionAfterDriveUpdated;
        AppUpdateManager.SilentNetAppUpdateType _silentNetAppUpdateType;

        /// <summary>
        /// Version info cached by a successful check or by an update run; while it is non-null,
        /// RunAppUpdateInternal does not fetch or compare again.
        /// </summary>
        U2CVersionInfo _availableVersionInfo;

        string _driveRootPath;

        /// <summary>
        /// Held for the whole of RunAppUpdateInternal, so two update threads on the same instance
        /// run one after the other.
        /// </summary>
        object installationLockObject = new object();

        IAppTrayNotifier _appTrayNotifier;
        IAppExitFunctionality _appExitFunctionality;

        /// <summary>
        /// Form told about the start and result of a check; when null, the check methods fall back
        /// to the tray notifier.
        /// </summary>
        IAppUpdateCheckingForm _updateCheckCaller;
        /// <summary>
        /// Form that receives progress, status text and completion of an update; set by
        /// CallUpdateAsync or CallUpdateExternalLauncher and read by the worker thread.
        /// </summary>
        IAppUpdateCallingForm _updateCaller;

        /// <summary>
        /// appTrayNotifier may be null; then runs without a caller form show nothing. The exit
        /// callback is used after a launcher has started successfully.
        /// </summary>
        public AppUpdateManager(string appPath, ActionAfterDriveUpdated_ actionAfterDriveUpdated, IAppExitFunctionality appExitFunctionality, ILog log, IAppTrayNotifier appTrayNotifier = null)
        {
            _actionAfterDriveUpdated = actionAfterDriveUpdated;

            _appTrayNotifier = appTrayNotifier;
            _appExitFunctionality = appExitFunctionality;

            _folderToDownloadNewAppVersionFile = Path.GetTempPath();

            _log = log;
        }

        /// <summary>
        /// Retry settings for deleting drive files. The loops run while i &lt;= count, so each path
        /// gets up to 7 attempts with a 500 ms pause after each failed one, about 3.5 seconds at
        /// most.
        /// </summary>
        const int directoryRemovingTrySleepMS = 500;
        const int directoryRemovingTriesCount = 6;
        const int fileRemovingTrySleepMS = 500;
        const int fileRemovingTriesCount = 6;

        // The program's .config may point the update folder elsewhere; the constant is the default.
        static string GetAppInstallationFolderUrl()
        {
            return ConfigurationManager.AppSettings["AppInstallationFolderUrl"] ?? AppInstallationFolderUrl;
        }

        string GetCurrentVersionXmlFileUrl()
        {
            // The tick count makes each request URL different, as U2CVersionInfo.xml?t= followed
            // by the current ticks, so a cached copy of the XML is not returned.
            string cacheAvoidingParameter = "t=" + DateTime.Now.Ticks.ToString();
            return GetAppInstallationFolderUrl() + AppCurrentVersionXmlFileName + "?" + cacheAvoidingParameter;
        }

        public Version GetThisAppVersion()
        {
            return AppVersionHelper.Version;
        }

        /// <summary>
        /// Fetches and deserializes the version XML. On a blank response or a parse failure it
        /// returns null with a reason in updateCheckMessage, which CheckAvailableAppVersion passes
        /// to usage analytics; on success the message is empty.
        /// </summary>
        U2CVersionInfo GetVersionInfofromHTTP(out string updateCheckMessage)
        {
            string webData = WebImplementation.GetStringContentFromHttp(GetCurrentVersionXmlFileUrl());
            if (string.IsNullOrWhiteSpace(webData))
            {
                updateCheckMessage = "Could not download available version info";
                return null;
            }
            string errorMessage;
            U2CVersionInfo versionInfo = XmlHelper.GetObjectFromXml<U2CVersionInfo>(webData, out errorMessage);
            if (versionInfo == null)
            {
                updateCheckMessage = string.Format("Could not parse available version info: {0}", errorMessage);
                return null;
            }
            updateCheckMessage = "";
            return versionInfo;
        }

        /// <summary>
        /// Returns true only when the server version is strictly newer. versionInfo is null when
        /// the XML could not be fetched or parsed, so callers tell a failed check from a version
        /// that is not newer by testing it for null.
        /// </summary>
        bool CheckAvailableAppVersion(out U2CVersionInfo versionInfo)
        {
            string updateCheckMessage;
            versionInfo = GetVersionInfofromHTTP(out updateCheckMessage);
            if (versionInfo == null)
            {
                UsageAnalytics.UsageAnalytics.Instance.App_UpdateCheckFailed(updateCheckMessage);
                _log.Log("AppUpdateManager.CheckAvailableAppVersion: Update check failed. Couldn't get available version info.");
                return false;
            }
            Version availableVersion;
            // A missing CurrentVersion becomes an empty string, which TryParse rejects, so the
            // check fails instead of throwing.
            if (!Version.TryParse(versionInfo.CurrentVersion ?? "", out availableVersion))
            {
                _log.Log("AppUpdateManager.CheckAvailableAppVersion: Update check failed. Couldn't get current version info. Available version: {0}", availableVersion);
                return false;
            }
            Version currentVersion = GetThisAppVersion();
            // Version compares components as numbers, so 1.10.0 is newer than 1.2.0 even though it
            // sorts lower as text.
            bool newerVersionAvailable = currentVersion < availableVersion;
            _log.Log("AppUpdateManager.CheckAvailableAppVersion: Update check completed. Newer app version available: {0}. Current version: {1}. Newer version: {2}", newerVersionAvailable, currentVersion, availableVersion);
            return newerVersionAvailable;
        }

        /// <summary>
        /// Runs on the thread started by CallCheckUpdateAndNotifyResultAsync. With a caller form it
        /// reports the start and the bool result; without one it shows a tray message for each
        /// outcome: available, could not check, or current.
        /// </summary>
        public void CheckIfAppNewerVersionAvailableAndNotifyResult()
        {
            if (_updateCheckCaller != null)
                _updateCheckCaller.Invoke(new UpdateCheckStarted(_updateCheckCaller.UpdateCheckStarted));

            U2CVersionInfo availableVersionInfo;
            bool bSuccess = CheckAvailableAppVersion(out availableVersionInfo);
            if (bSuccess)
            {
                // Caching the info here lets a later RunAppUpdateInternal download without
                // checking again.
                _availableVersionInfo = availableVersionInfo;
                if (_updateCheckCaller != null)
                    _updateCheckCaller.Invoke(new UpdateCheckCompleted(_updateCheckCaller.UpdateCheckCompleted), bSuccess);
                else if (_appTrayNotifier != null)
                    _appTrayNotifier.ShowGeneralNotificationLongerTimeout(Resource.UpdateIsAvailableDisplayText, false);
            }
            else
            {
                if (_updateCheckCaller != null)
                    _updateCheckCaller.Invoke(new UpdateCheckCompleted(_updateCheckCaller.UpdateCheckCompleted), bSuccess);
                else if(_appTrayNotifier != null)
                    _appTrayNotifier.ShowGeneralNotificationLongerTimeout(availableVersionInfo == null ? Resource.CouldNotCheckForUpdatesDisplayText : Resource.YourVersionIsCurrentDisplayText, false);
            }
        }

        /// <summary>
        /// Like CheckIfAppNewerVersionAvailableAndNotifyResult, but without a caller form the tray
        /// is used only when a newer version exists; failures and up-to-date results stay silent.
        /// </summary>
        public void CheckIfAppNewerVersionAvailableAndNotifyIfAvailable()
        {
            if (_updateCheckCaller != null)
                _updateCheckCaller.Invoke(new UpdateCheckStarted(_updateCheckCaller.UpdateCheckStarted));

            U2CVersionInfo availableVersionInfo;
            bool bSuccess = CheckAvailableAppVersion(out availableVersionInfo);
            if (bSuccess)
            {
                _availableVersionInfo = availableVersionInfo;
                if (_updateCheckCaller != null)
                    _updateCheckCaller.Invoke(new UpdateCheckCompleted(_updateCheckCaller.UpdateCheckCompleted), bSuccess);
                else if (_appTrayNotifier != null)
                    _appTrayNotifier.ShowGeneralNotificationLongerTimeout(Resource.UpdateIsAvailableDisplayText, false);
            }
            else
            {
                if (_updateCheckCaller != null)
                    _updateCheckCaller.Invoke(new UpdateCheckCompleted(_updateCheckCaller.UpdateCheckCompleted), bSuccess);
            }
        }

        /// <summary>
        /// Appends the file name from U2CVersionInfo to the base folder, with no encoding or query
        /// string.
        /// </summary>
        static string GetCurrentVersionInstallationFileUrl(string installationFileName)
        {
            return GetAppInstallationFolderUrl() + installationFileName;
        }

        /// <summary>
        /// Raised by the WebClient during DownloadFileAsync; maps its 0 to 100 percent into the
        /// stored progress range.
        /// </summary>
        void installation_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (_updateCaller != null)
            {
                // With start 5, end 50 and 40 percent: 5 + (int)(0.4 * 45) = 5 + 18 = 23.
                int currentProgress = _installationDownloadingProgressStart + (int)(0.01 * e.ProgressPercentage * (_installationDownloadingProgressEnd - _installationDownloadingProgressStart));
                TryInvokeUpdateCaller(new AppUpdateProgress(_updateCaller.AppUpdateProgress), currentProgress);
            }
        }

        /// <summary>
        /// Any exception, including a null caller or a failing Invoke on the form, is swallowed and
        /// reported as false. Callers in this class ignore the result, so a closed form does not
        /// stop an update.
        /// </summary>
        bool TryInvokeUpdateCaller(Delegate targetMethod, params object[] args)
        {
            try
            {
                if (_updateCaller == null)
                    throw new NullReferenceException("_updateCaller is null.");
                _updateCaller.Invoke(targetMethod, args);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        void installation_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Success needs both no error and no cancellation; the completed flag set next ends
            // the polling loop.
            _bInstallationDownloadedSuccessfully = (e.Error == null && !e.Cancelled);

            _bDownloadCompleted = true;
        }

        /// <summary>
        /// Downloads the installation file to installationFilePath and blocks the calling thread
        /// until the WebClient reports completion or about 600 seconds pass. Returns true only when
        /// the completion callback reported success; on a timeout the success flag stays false.
        /// </summary>
        bool DownloadInstallationVersionFromHTTPToAppFolder(string installationFileName, string installationFilePath, int progressStart, int progressEnd)
        {
            _installationDownloadingProgressStart = progressStart;
            _installationDownloadingProgressEnd = progressEnd;

            String installationUrl = GetCurrentVersionInstallationFileUrl(installationFileName);

            if (_log != null)
            {
                _log.Log(String.Format("DownloadInstallationVersionFromHTTPToAppFolder: download arguments: installationUrl: {0}, installationFilePath: {1}",
                    installationUrl, installationFilePath));
            }

            // The lock is held through the whole wait, so any other code locking
            // WebImplementation.HttpRequestsLockObject waits for the download.
            lock (WebImplementation.HttpRequestsLockObject)
            {
                try
                {
                    using (TimeoutWebClient wc = new TimeoutWebClient())
                    {
                        // Optional timeout from AppSettings. Convert.ToInt32 throws on non-numeric
                        // text, and only WebException is caught below.
                        string timeoutValue = ConfigurationManager.AppSettings["ElsaTor_WebClient_Timeout"];
                        if (!String.IsNullOrEmpty(timeoutValue))
                        {
                            Int32 timeout = Convert.ToInt32(timeoutValue);
                            wc.Timeout = timeout;
                        }

                        wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(installation_DownloadProgressChanged);
                        wc.DownloadFileCompleted += new AsyncCompletedEventHandler(installation_DownloadFileCompleted);

                        // Both flags are reset before starting because the same instance may
                        // download more than once.
                        _bDownloadCompleted = false;
                        _bInstallationDownloadedSuccessfully = false;

                        wc.DownloadFileAsync(new Uri(installationUrl), installationFilePath);

                        // Polls once a second for up to 600 rounds, about ten minutes, and stops
                        // early once the completion callback has run.
                        for (int i = 0; i < 600; i++)
                        {
                            Thread.Sleep(1000);
                            if (_bDownloadCompleted)
                                break;
                        }
                    }
                }
                catch (WebException ex)
                {
                    if (ex.Response is HttpWebResponse)
                    {
                        HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;

                        return false;
                    }

                    return false;
                }

                // Reached whether the wait ended by completion or by timeout; in both cases the
                // stored flag decides the result.
                if (!_bInstallationDownloadedSuccessfully)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Copies with the Windows xcopy command in a hidden process and judges success by its exit
        /// code. When bRemoveDstBeforeCopying is set, destPath is deleted first through IOUtils,
        /// and a failed deletion returns false without copying.
        /// </summary>
        static bool XCopy(string sourcePath, string destPath, bool bRemoveDstBeforeCopying)
        {
            if (bRemoveDstBeforeCopying)
                if (!IOUtils.DeleteFileIfExists(destPath))
                    return false;

            // /Y overwrites without prompting, /F lists full file names and /I treats the
            // destination as a folder; both paths are quoted so spaces survive.
            string arguments = String.Format("\"{0}\" \"{1}\" /Y /F /I", sourcePath, destPath);
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo("xcopy", arguments);
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                using (Process process = Process.Start(processInfo))
                {
                    process.WaitForExit();
                    // xcopy reports a missing source or a failed copy by its exit code
                    if (process.ExitCode != 0)
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure to start xcopy is turned into false.
                ex.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Extracts the zip's entries into destPath in order, overwriting existing files, and
        /// reports progress after each one. It returns false at the first entry whose path leaves
        /// destPath or on any exception; entries already extracted stay on disk.
        /// </summary>
        static bool Unzip(string sourcePath, string destPath, int progressStart, int progressEnd, IAppUpdateCallingForm updateCaller)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(sourcePath))
                {
                    int currentProgress = progressStart;

                    var stepsCount = zip.Count;
                    // Each entry counts for an equal share of the range; the guard avoids division
                    // by zero for an empty zip, which extracts nothing and returns true.
                    double progressStep = stepsCount > 0 ? 1.0 / stepsCount : 1.0;
                    double progresDbl = 0.0;

                    foreach (ZipEntry e in zip)
                    {
                        // Checked before extracting, so an entry named like ..\a.dll is rejected
                        // instead of being written above destPath.
                        if (!IsEntryInsideFolder(destPath, e.FileName))
                            return false;

                        e.Extract(destPath, ExtractExistingFileAction.OverwriteSilently);

                        progresDbl += progressStep;
                        // With range 60 to 98 and 4 entries, the first entry gives 60 + (int)(0.25
                        // * 38) = 60 + 9 = 69, and the last gives 98.
                        currentProgress = progressStart + (int)(progresDbl * (progressEnd - progressStart));
                        if (updateCaller != null)
                            updateCaller.Invoke(new AppUpdateProgress(updateCaller.AppUpdateProgress), currentProgress);
                    }
                }
            }
            catch (Exception )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the entry against the folder and tests that the result still lies under it. For
        /// folder C:\Temp\out and entry ..\a.dll the full path is C:\Temp\a.dll, which does not
        /// start with C:\Temp\out\, so the result is false.
        /// </summary>
        private static bool IsEntryInsideFolder(string folderPath, string entryName)
        {
            string baseFullPath = Path.GetFullPath(folderPath);
            // The trailing separator keeps a sibling such as C:\Temp\out2 from passing the prefix
            // test for C:\Temp\out.
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFullPath += Path.DirectorySeparatorChar;
            string entryFullPath = Path.GetFullPath(Path.Combine(baseFullPath, entryName ?? ""));
            // Case is ignored because Windows paths are not case-sensitive.
            return entryFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
        }

        static string GetDriveNameFromDriveRootPath(string driveRootPath)
        {
            // The guard ensures at least two characters starting with a letter and a colon before
            // Left(2) is applied. Anything else, such as a UNC path or empty text, gives an empty
            // string, which makes the FormatDrive cleanup fail.
            if (string.IsNullOrWhiteSpace(driveRootPath) || driveRootPath.Length < 2 || !char.IsLetter(driveRootPath[0]) || driveRootPath[1] != ':')
                return "";
            return driveRootPath.Left(2);
        }

        /// <summary>
        /// Deletes a folder tree, retrying after IOException. DirectoryNotFoundException derives
        /// from IOException and counts as success, since the folder is then already gone. Other
        /// exception types are not caught and leave the method.
        /// </summary>
        static bool RemoveDirectory_RetryAfterSleep(string directoryPath, ILog log)
        {
            bool bDone = false;
            for (int i = 0; i <= directoryRemovingTriesCount; ++i)
            {
                try
                {
                    Directory.Delete(directoryPath, true);
                    bDone = true;
                }
                catch (IOException ex)
                {
                    log.Log("RemoveFilesBeforeUpdating: Failed to remove directory " + directoryPath + " at " + (i + 1).ToString() + " attempt:");
                    log.Log(ex);
                    bDone = (ex is DirectoryNotFoundException);
                }
                if (bDone)
                    break;
                Thread.Sleep(directoryRemovingTrySleepMS);
            }

            return bDone;
        }

        /// <summary>
        /// Same retry pattern for one file; a FileNotFoundException counts as success.
        /// </summary>
        static bool RemoveFile_RetryAfterSleep(string filePath, ILog log)
        {
            bool bDone = false;
            for (int i = 0; i <= fileRemovingTriesCount; ++i)
            {
                try
                {
                    File.Delete(filePath);
                    bDone = true;
                }
                catch (IOException ex)
                {
                    log.Log("RemoveFilesBeforeUpdating: Failed to remove file " + filePath + " at " + (i + 1).ToString() + " attempt:");
                    log.Log(ex);
                    bDone = (ex is FileNotFoundException);
                }
                if (bDone)
                    break;
                Thread.Sleep(fileRemovingTrySleepMS);
            }

            return bDone;
        }

        /// <summary>
        /// Prepares the drive for extraction according to the chosen mode. It returns false at the
        /// first step that fails, which can leave a partly cleaned drive. Paths are built with
        /// Path.Combine on driveRootPath, so that value is expected to be a root such as E:\.
        /// </summary>
        bool RemoveFilesBeforeUpdating(string driveRootPath, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating)
        {
            // First stop Drive Security before formatting / removing BIN folder
            DriveSecurityManager.Stop(driveRootPath);
            switch (removeBeforeUpdating)
            {
                case AppUpdateManager.RemoveBeforeUpdating.OnlyNetAppFiles:
                    {
                        // Only the contents of BIN\BIN are removed and the folder itself stays:
                        // subfolders first, then files, then the launcher in the drive root.
                        string binBinFolderPath = Path.Combine(driveRootPath, BIN_BIN_Folder);
                        bool bDirExists;
                        try
                        {
                            bDirExists = Directory.Exists(binBinFolderPath);
                        }
                        catch (IOException ex)
                        {
                            _log.Log("RemoveFilesBeforeUpdating: Failed to chek if " + binBinFolderPath + " exists:");
                            _log.Log(ex);
                            return false;
                        }
                        if (bDirExists)
                        {
                            string[] dirs;
                            try
                            {
                                dirs = Directory.GetDirectories(binBinFolderPath);
                            }
                            catch (IOException ex)
                            {
                                _log.Log("RemoveFilesBeforeUpdating: Failed to get subdirectories for " + binBinFolderPath + ":");
                                _log.Log(ex);
                                return false;
                            }
                            foreach (var dirPath in dirs)
                            {
                                if (!RemoveDirectory_RetryAfterSleep(dirPath, _log))
                                    return false;
                            }

                            string[] files;
                            try
                            {
                                files = Directory.GetFiles(binBinFolderPath);
                            }
                            catch (IOException ex)
                            {
                                _log.Log("RemoveFilesBeforeUpdating: Failed to get files in " + binBinFolderPath + ":");
                                _log.Log(ex);
                                return false;
                            }
                            foreach (var filePath in files)
                            {
                                if (!RemoveFile_RetryAfterSleep(filePath, _log))
                                    return false;
                            }
                        }

                        string u2cLauncherExePath = Path.Combine(driveRootPath, U2C_Launcher_exe_fileName);
                        bool bFileExists;
                        try
                        {
                            bFileExists = File.Exists(u2cLauncherExePath);
                        }
                        catch (IOException ex)
                        {
                            _log.Log("RemoveFilesBeforeUpdating: Failed to chek if " + u2cLauncherExePath + " exists:");
                            _log.Log(ex);
                            return false;
                        }
                        if (bFileExists)
                        {
                            if (!RemoveFile_RetryAfterSleep(u2cLauncherExePath, _log))
                                return false;
                        }
                        return true;
                    }
                case AppUpdateManager.RemoveBeforeUpdating.EntireBINFolder:
                    {
                        // Removes BIN with everything below it; unlike FormatDrive, this mode
                        // keeps no copy of BIN\config.txt.
                        string binFolderPath = Path.Combine(driveRootPath, BIN_Folder);
                        bool bDirExists;
                        try
                        {
                            bDirExists = Directory.Exists(binFolderPath);
                        }
                        catch (IOException ex)
                        {
                            _log.Log("RemoveFilesBeforeUpdating: Failed to chek if " + binFolderPath + " exists:");
                            _log.Log(ex);
                            return false;
                        }
                        if (bDirExists)
                        {
                            if (!RemoveDirectory_RetryAfterSleep(binFolderPath, _log))
                                return false;
                        }
                        return true;
                    }
                case AppUpdateManager.RemoveBeforeUpdating.FormatDrive:
                    {
                        // A root that is not a letter-colon path ends this mode with false before
                        // any file is touched.
                        string driveName = GetDriveNameFromDriveRootPath(driveRootPath);
                        if (String.IsNullOrWhiteSpace(driveName))
                            return false;

                        DriveInfo driveInfo = new DriveInfo(driveName);

                        bool bFormatSuccess = false;

                        // Save config.txt file before formatting
                        string configTxtPath = Path.Combine(driveRootPath, "BIN\\config.txt");
                        // config.txt is copied into the temp folder under the same name, replacing
                        // any earlier copy; if the copy fails, the restore step below is skipped.
                        bool bHasSavedConfigTxtFile = File.Exists(configTxtPath);
                        if (bHasSavedConfigTxtFile)
                        {
                            try
                            {
                                File.Copy(configTxtPath, Path.Combine(Path.GetTempPath(), "config.txt"), true);
                            }
                            catch (IOException ex)
                            {
                                ex.ToString();
                                _log.Log("RemoveFilesBeforeUpdating: Failed to backup config.txt");
                                bHasSavedConfigTxtFile = false;
                            }
                        }

                        string formattingErrMsg;
                        // A failed format is logged, but the config restore below still runs
                        // either way.
                        bFormatSuccess = DriveFormatter.FormatRemovableDrive(driveInfo, out formattingErrMsg);
                        if (!bFormatSuccess)
                        {
                            _log.Log("RemoveFilesBeforeUpdating: Failed to format drive: " + formattingErrMsg);
                        }

                        // Restore config.txt file
                        if (bHasSavedConfigTxtFile)
                        {
                            try
                            {
                                // BIN is recreated first because formatting removed it. The saved
                                // copy is then written back and the temp copy deleted. A failure
                                // here is only logged and does not change the returned value.
                                Directory.CreateDirectory(Path.Combine(driveRootPath, BIN_Folder));
                                File.Copy(Path.Combine(Path.GetTempPath(), "config.txt"), configTxtPath, true);
                                File.Delete(Path.Combine(Path.GetTempPath(), "config.txt"));
                            }
                            catch (IOException)
                            {
                                _log.Log("RemoveFilesBeforeUpdating: Failed to restore config.txt");
                            }
                        }

                        // For this mode, success depends only on the format result.
                        return bFormatSuccess;
                    }
                default:
                    {
                        // A value outside the enum throws; RunAppUpdateInternal does not catch it.
                        throw new NotImplementedException(String.Format("RemoveFilesBeforeUpdating for {0}", removeBeforeUpdating));
                    }
            }
        }

        /// <summary>
        /// Sets the BIN folder's attributes to exactly Hidden and Directory, replacing any others
        /// such as ReadOnly. A missing folder is skipped and any exception is ignored, so hiding
        /// never fails an update.
        /// </summary>
        static void SetDirectoriesFilesHidden(string driveRootPath)
        {
            string binFolderPath = Path.Combine(driveRootPath, FolderOnDriveToSetHiddenAfterUpdate);
            try
            {
                if (Directory.Exists(binFolderPath))
                {
                    DirectoryInfo di = new DirectoryInfo(binFolderPath);
                    di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Extracts the zip into the drive root and hides BIN only when the extraction succeeded.
        /// </summary>
        static bool UpdateAppFilesOnUSBDrive(string installationFilePath, string driveRootPath, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating, int progressStart, int progressEnd, IAppUpdateCallingForm updateCaller)
        {
            bool bSuccess = Unzip(installationFilePath, driveRootPath, progressStart, progressEnd, updateCaller);
            if (!bSuccess)
                return false;

            SetDirectoriesFilesHidden(driveRootPath);

            return bSuccess;
        }

        /// <summary>
        /// A missing file counts as removed; only an IOException gives false.
        /// </summary>
        static bool RemoveInstallationFile(string installationFilePath)
        {
            try
            {
                if (File.Exists(installationFilePath))
                    File.Delete(installationFilePath);
            }
            catch (IOException ex)
            {
                ex.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the zip name for the installation type from the version info; Full, for example,
        /// gives FullInstallationFileName.
        /// </summary>
        static string GetInstallationFileNameForInstallationType(U2CVersionInfo installationInfo, AppUpdateManager.InstallationType installationType)
        {
            switch (installationType)
            {
                case InstallationType.LightWeight:
                    return installationInfo.InstallationFileName;
                case InstallationType.FullWoDotNet:
                    return installationInfo.InstallationDotNetInstallExcludedFileName;
                case InstallationType.Full:
                    return installationInfo.FullInstallationFileName;
                default:
                    throw new NotImplementedException(String.Format("Internal logic error: installationType {0} is not supported by GetInstallationFileNameForInstallationType", installationType));
            }
        }

        /// <summary>
        /// Entry point of the update thread. Usage analytics hears only about failures, by result
        /// name such as CouldNotDownloadAppUpdate.
        /// </summary>
        void RunAppUpdate()
        {
            AppUpdateResult result;
            if (!RunAppUpdateInternal(out result))
                UsageAnalytics.UsageAnalytics.Instance.App_UpdateFailed(result.ToString());
        }

        /// <summary>
        /// Runs the whole update and returns false with the failing step as result. Progress is 5
        /// when the download starts, 5 to 50 during it, 50 before cleanup, 60 to 98 while
        /// extracting, 98 before launching and 100 at the end.
        /// </summary>
        bool RunAppUpdateInternal(out AppUpdateResult result)
        {
            U2CVersionInfo availableVersionInfo;

            lock (installationLockObject)
            {
                if (_updateCaller != null)
                {
                    TryInvokeUpdateCaller(new AppUpdateStarted(_updateCaller.AppUpdateStarted));
                    TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(_updateCaller.AppUpdateStatusMessage), "Initilysing installation...");
                }

                // Version info from an earlier check is used as it is, without comparing versions
                // again.
                if (_availableVersionInfo == null)
                {
                    bool bSuccess = CheckAvailableAppVersion(out availableVersionInfo);
                    _availableVersionInfo = availableVersionInfo;

                    // With skipVersionCheck the update proceeds whenever the info could be
                    // fetched, even for a version that is not newer. A fetch failure ends the run
                    // as CouldNotDownloadAvailableVersionInfo in either case.
                    if (_skipVersionCheckDuringUpdateCall || _availableVersionInfo == null)
                    {
                        if (_availableVersionInfo == null)
                        {
                            if (_updateCaller != null)
                                TryInvokeUpdateCaller(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), Resource.CouldNotDownloadInstallationDisplayText);
                            else if (_appTrayNotifier != null)
                                _appTrayNotifier.ShowGeneralNotification(Resource.CouldNotDownloadInstallationDisplayText, false);
                            result = AppUpdateResult.CouldNotDownloadAvailableVersionInfo;
                            return false;
                        }
                        else
                        {
                            // Ok, let's update drive
                        }
                    }
                    else
                    {
                        // Not newer: the run reports the version as current and returns true with
                        // Ok, so RunAppUpdate records no failure.
                        if (!bSuccess)
                        {
                            _availableVersionInfo = null; // not newer: the next call checks again
                            if (_updateCaller != null)
                                TryInvokeUpdateCaller(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), Resource.YourVersionIsCurrentDisplayText);
                            else if (_appTrayNotifier != null)
                                _appTrayNotifier.ShowGeneralNotification(Resource.YourVersionIsCurrentDisplayText, false);
                            result = AppUpdateResult.Ok;
                            return true;
                        }
                        else
                        {
                            // Ok, let's update drive
                        }
                    }
                }

                // Cleanup and extraction need the drive root set by a Call method; an empty one
                // ends the run as InternalError.
                if (String.IsNullOrWhiteSpace(_driveRootPath))
                {
                    if (_updateCaller != null)
                        TryInvokeUpdateCaller(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), Resource.YourVersionIsCurrentDisplayText);
                    else if (_appTrayNotifier != null)
                        _appTrayNotifier.ShowGeneralNotification(Resource.YourVersionIsCurrentDisplayText, false);
                    result = AppUpdateResult.InternalError;
                    return false;
                }

                if (_updateCaller != null)
                {
                    TryInvokeUpdateCaller(new AppUpdateProgress(_updateCaller.AppUpdateProgress), 5);
                    TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(_updateCaller.AppUpdateStatusMessage), "Downloading installation files...");
                }

                if (_log != null)
                {
                    _log.Log(String.Format("RunAppUpdate: ready to download, getting pathes (folder for installation file: {0}, availableVersion: {1}/{2}/{3}/{4}, installation: {5}",
                        _folderToDownloadNewAppVersionFile, _availableVersionInfo.CurrentVersion, _availableVersionInfo.InstallationFileName, _availableVersionInfo.InstallationDotNetInstallExcludedFileName, _availableVersionInfo.FullInstallationFileName, _installationType));
                }
                string installationFileName = GetInstallationFileNameForInstallationType(_availableVersionInfo, _installationType);
                // The zip lands in the temp folder under its server file name.
                string installationFilePath = Path.Combine(Path.GetTempPath(), installationFileName);

                if (_log != null)
                {
                    _log.Log(String.Format("RunAppUpdate: ready to download, arguments: installationFileFolder: {0}, installationFileName: {1}",
                        _folderToDownloadNewAppVersionFile, installationFileName));
                }
                // The download fills 5 to 50 percent; when it fails, the drive has not been
                // changed yet.
                if (!DownloadInstallationVersionFromHTTPToAppFolder(installationFileName, installationFilePath, 5, 50))
                {
                    WriteLog("RunAppUpdate: Failed to download installation version from HTTP to App folder.");

                    if (_updateCaller != null)
                        TryInvokeUpdateCaller(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), Resource.CouldNotDownloadInstallationDisplayText);
                    else if (_appTrayNotifier != null)
                        _appTrayNotifier.ShowGeneralNotification(Resource.CouldNotDownloadInstallationDisplayText, false);
                    result = AppUpdateResult.CouldNotDownloadAppUpdate;
                    return false;
                }
                else
                {
                    WriteLog("RunAppUpdate: Installation version has been downloaded from HTTP to App folder.");
                }

                if (_updateCaller != null)
                {
                    TryInvokeUpdateCaller(new AppUpdateProgress(_updateCaller.AppUpdateProgress), 50);
                    TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(_updateCaller.AppUpdateStatusMessage), "Cleaning previous installation...");
                }

                WriteLog("Removing files before updating...");
                // Drive files are removed only after a successful download, so a failed download
                // leaves the old installation in place.
                bool bFilesRemovalSuccess = RemoveFilesBeforeUpdating(_driveRootPath, _removeBeforeUpdating);
                WriteLog("Files have been removed successfully: {0}", bFilesRemovalSuccess);
                if (!bFilesRemovalSuccess)
                {
                    if (_updateCaller != null)
                        TryInvokeUpdateCaller(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), _removeBeforeUpdating == AppUpdateManager.RemoveBeforeUpdating.FormatDrive ? Resource.CouldNotFormatDriveDisplayText : Resource.CouldNotCleanDriveFilesDisplayText);
                    else if (_appTrayNotifier != null)
                        _appTrayNotifier.ShowGeneralNotification(_removeBeforeUpdating == AppUpdateManager.RemoveBeforeUpdating.FormatDrive ? Resource.CouldNotFormatDriveDisplayText : Resource.CouldNotCleanDriveFilesDisplayText, false);
                    result = AppUpdateResult.CouldNotCleanAppInstallationFiles;
                    return false;
                }

                if (_updateCaller != null)
                {
                    TryInvokeUpdateCaller(new AppUpdateProgress(_updateCaller.AppUpdateProgress), 60);
                    TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(_updateCaller.AppUpdateStatusMessage), "Extracting installation files...");
                }

                WriteLog("Updating app files on USB drive...");
                // Extraction fills 60 to 98 percent.
                bool bFilesUpdatingSuccess = UpdateAppFilesOnUSBDrive(installationFilePath, _driveRootPath, _removeBeforeUpdating, 60, 98, _updateCaller);
                WriteLog("App files have been updated on USB drive successfully: {0}", bFilesUpdatingSuccess);

                WriteLog("Removing installation file...");
                // The zip is deleted whether or not extraction worked, and before any failure is
                // reported; a failed deletion is only logged.
                bool bInstallationFileRemovalSuccess = RemoveInstallationFile(installationFilePath);
                WriteLog("Installation file has been removed successfully: {0}", bInstallationFileRemovalSuccess);

                if (!bFilesUpdatingSuccess)
                {
                    if (_updateCaller != null)
                        TryInvokeUpdateCaller(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), Resource.CouldNotUpdateDisplayText);
                    else if (_appTrayNotifier != null)
                        _appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayText, false);
                    result = AppUpdateResult.CouldNotExtractAppUpdate;
                    return false;
                }

                if (_updateCaller != null)
                {
                    TryInvokeUpdateCaller(new AppUpdateProgress(_updateCaller.AppUpdateProgress), 98);
                    TryInvokeUpdateCaller(new AppUpdateStatusMessageUpdate(_updateCaller.AppUpdateStatusMessage), "Completing installation...");
                }

                bool bCouldNotAccessToRunLauncherExe = false;
                // With NoAction the run ends without starting the launcher; otherwise
                // StartU2CFromDriveAndExit calls AppExit once the launcher has started.
                if (_actionAfterDriveUpdated != ActionAfterDriveUpdated_.NoAction)
                {
                    // StartDriveLauncherApp passes an empty array; SilentNetAppUpdate asks the
                    // helper for arguments that match the stored notification type.
                    string[] u2cFromDriveCommandLineArgs = _actionAfterDriveUpdated == ActionAfterDriveUpdated_.SilentNetAppUpdate ? USB2CloudFromDriveHelper.GetU2CFromDriveCommandLineArgsForAction(_silentNetAppUpdateType) : new string[0];
                    WriteLog("Starting U2C Launcher from drive and exiting...");
                    bCouldNotAccessToRunLauncherExe = !StartU2CFromDriveAndExit(_driveRootPath, u2cFromDriveCommandLineArgs);
                    WriteLog("U2C launcher has been launched and the app has been exited successfully: {0}", !bCouldNotAccessToRunLauncherExe);
                }

                // Completion is reported to the form even when the launcher could not be started;
                // that case shows only in the returned result.
                if (_updateCaller != null)
                {
                    TryInvokeUpdateCaller(new AppUpdateProgress(_updateCaller.AppUpdateProgress), 100);
                    TryInvokeUpdateCaller(new AppUpdateCompleted(_updateCaller.AppUpdateCompleted));
                }

                if (bCouldNotAccessToRunLauncherExe)
                {
                    result = AppUpdateResult.CouldNotRunLauncherToCompleteUpdate;
                    return false;
                }
                else
                {
                    result = AppUpdateResult.Ok;
                    return true;
                }
            }
        }

        /// <summary>
        /// Formats msg with args before logging, so every placeholder in msg needs a matching
        /// argument or String.Format throws; nothing happens without a log.
        /// </summary>
        void WriteLog(string msg, params object[] args)
        {
            if (_log != null)
            {
                _log.Log(String.Format(msg, args));
            }
        }

        /// <summary>
        /// Adds /SecureDrive when the app runs from a secure drive and the argument is not already
        /// present, compared case-insensitively. For {"/x"} on a secure drive the result is {"/x",
        /// "/SecureDrive"}; otherwise the same array is returned.
        /// </summary>
        public string[] GetCommandArgsForStartingU2CFromDrive(string[] u2cFromDriveCommandLineArgs)
        {
            string[] updatedU2cFromDriveCommandLineArgs = u2cFromDriveCommandLineArgs;
            if (SecureDriveUtil.IsSecureDrive)
            {
                bool bSecureDriveArgFound = u2cFromDriveCommandLineArgs.Any(a => String.Compare(a, RunFromSecureDriveParameter, StringComparison.OrdinalIgnoreCase) == 0);
                if (bSecureDriveArgFound == false)
                {
                    var newArgsList = u2cFromDriveCommandLineArgs.ToList();
                    newArgsList.Add(RunFromSecureDriveParameter);
                    updatedU2cFromDriveCommandLineArgs = newArgsList.ToArray();
                }
            }
            return updatedU2cFromDriveCommandLineArgs;
        }

        /// <summary>
        /// Stores the drive root, starts the drive's launcher with the adjusted arguments and calls
        /// AppExit only if that start succeeded. Here the form is invoked directly, so an exception
        /// from Invoke propagates to the caller.
        /// </summary>
        public bool StartU2CFromDriveAndExit(string driveRootPath, string[] u2cFromDriveCommandLineArgs)
        {
            _driveRootPath = driveRootPath;
            if (!USB2CloudFromDriveHelper.StartU2CFromDrive(_driveRootPath, GetCommandArgsForStartingU2CFromDrive(u2cFromDriveCommandLineArgs)))
            {
                if (_updateCaller != null)
                    _updateCaller.Invoke(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), Resource.CouldNotRunDisplayText);
                else if (_appTrayNotifier != null)
                    _appTrayNotifier.ShowGeneralNotification(Resource.CouldNotRunDisplayText, false);
                return false;
            }

            _appExitFunctionality.AppExit();

            return true;
        }

        /// <summary>
        /// Variant for any executable that needs no instance: when the start fails it returns false
        /// and the app keeps running.
        /// </summary>
        public static bool StartExternalAppAndExit(string path, string[] args, IAppExitFunctionality appExitFunctionality)
        {
            if (!USB2CloudFromDriveHelper.StartApp(path, args, true))
            {
                return false;
            }

            appExitFunctionality.AppExit();

            return true;
        }

        /// <summary>
        /// Starts CheckIfAppNewerVersionAvailableAndNotifyIfAvailable on a new thread with the
        /// caller's culture, so caller must be non-null. The skip flag is cleared, so a later
        /// update compares versions unless cached info exists.
        /// </summary>
        public void CallCheckUpdateAndNotifyIfAvailableAsync(string driveRootPath, IAppUpdateCheckingForm caller)
        {
            _driveRootPath = driveRootPath;
            _skipVersionCheckDuringUpdateCall = false;

            _updateCheckCaller = caller;

            UsageAnalytics.UsageAnalytics.Instance.App_UpdateCheck(false);
            ThreadManager.Instance.CreateAndStartThread(CheckIfAppNewerVersionAvailableAndNotifyIfAvailable, caller.LanguageCultureInfo);
        }

        /// <summary>
        /// Same setup as the method above, but starts the check that reports every outcome, and
        /// passes true to App_UpdateCheck where the other passes false.
        /// </summary>
        public void CallCheckUpdateAndNotifyResultAsync(string driveRootPath, IAppUpdateCheckingForm caller)
        {
            _driveRootPath = driveRootPath;
            _skipVersionCheckDuringUpdateCall = false;

            _updateCheckCaller = caller;

            UsageAnalytics.UsageAnalytics.Instance.App_UpdateCheck(true);
            ThreadManager.Instance.CreateAndStartThread(CheckIfAppNewerVersionAvailableAndNotifyResult, caller.LanguageCultureInfo);
        }

        /// <summary>
        /// Stores every option in fields before starting RunAppUpdate on a new thread, since that
        /// thread reads them from the fields rather than from arguments.
        /// </summary>
        public void CallUpdateAsync(string driveRootPath, bool skipVersionCheck, AppUpdateManager.InstallationType installationType, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating, AppUpdateManager.SilentNetAppUpdateType silentNetAppUpdateType, IAppUpdateCallingForm caller)
        {
            _driveRootPath = driveRootPath;
            _skipVersionCheckDuringUpdateCall = skipVersionCheck;
            _installationType = installationType;
            _removeBeforeUpdating = removeBeforeUpdating;
            _silentNetAppUpdateType = silentNetAppUpdateType;
            _updateCaller = caller;

            // Formatting the drive is recorded as a drive reset and every other mode as an update.
            if (removeBeforeUpdating != AppUpdateManager.RemoveBeforeUpdating.FormatDrive)
                UsageAnalytics.UsageAnalytics.Instance.App_Update(true);
            else
                UsageAnalytics.UsageAnalytics.Instance.App_DriveReset();

            ThreadManager.Instance.CreateAndStartThread(RunAppUpdate, caller.LanguageCultureInfo);
        }

        /// <summary>
        /// Launcher used by CallUpdateExternalLauncher; it is looked up in BIN\BIN on the drive.
        /// </summary>
        protected const string ExternalLauncherExeName = @"USB-to-Cloud-Launcher.exe";

        protected static string GetExternalLauncherSrcPath(string driveRootPath)
        {
            // For root E:\ this gives E:\BIN\BIN\USB-to-Cloud-Launcher.exe; the separator added
            // after BIN\BIN does not change the combined path.
            return Path.Combine(driveRootPath, BIN_BIN_Folder + Path.DirectorySeparatorChar, ExternalLauncherExeName);
        }

        protected static string GetExternalLauncherDstFolder()
        {
            return Path.GetTempPath() + Path.DirectorySeparatorChar;
        }

        protected static string GetExternalLauncherDstPath()
        {
            return GetExternalLauncherDstFolder() + ExternalLauncherExeName;
        }

        /// <summary>
        /// Runs synchronously on the calling thread. It builds a root such as E:\ from the drive
        /// letter, copies the launcher from the drive into the temp folder, starts the copy with
        /// the parameters' arguments and exits the app. A failed copy or start is reported and the
        /// app keeps running.
        /// </summary>
        public void CallUpdateExternalLauncher(ExternalLauncherCore.Parameters parameters, IAppUpdateCallingForm caller)
        {
            _driveRootPath = parameters.DriveLetter.ToString() + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar;
            _updateCaller = caller;

            if (_updateCaller != null)
            {
                _updateCaller.Invoke(new AppUpdateStatusMessageUpdate(_updateCaller.AppUpdateStatusMessage), "Initializing...");
            }

            string tempDir = GetExternalLauncherDstFolder();
            string tempPath = GetExternalLauncherDstPath();
            // A non-zero xcopy exit code, as for a missing source file, turns into the
            // could-not-update report below.
            bool bSuccess = XCopy(GetExternalLauncherSrcPath(_driveRootPath), tempDir, true);
            if (!bSuccess)
            {
                if (_updateCaller != null)
                    _updateCaller.Invoke(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), Resource.CouldNotUpdateDisplayText);
                else if (_appTrayNotifier != null)
                    _appTrayNotifier.ShowGeneralNotification(Resource.CouldNotUpdateDisplayText, false);
            }
            else
            {
                // The parameters are turned back into command-line arguments for the copied
                // launcher.
                string[] cmdArgs = parameters.ToArgs();
                bool bLaunchSuccess = StartExternalAppAndExit(tempPath, cmdArgs, _appExitFunctionality);
                if (!bLaunchSuccess)
                {
                    if (_updateCaller != null)
                        _updateCaller.Invoke(new AppUpdateNotCompleted(_updateCaller.AppUpdateNotCompleted), Resource.CouldNotRunDisplayText);
                    else if (_appTrayNotifier != null)
                        _appTrayNotifier.ShowGeneralNotification(Resource.CouldNotRunDisplayText, false);
                }
                else
                {
                    // Exiting application...
                }
            }
        }
    }
}
