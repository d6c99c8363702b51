/*
 * Sends the tool's usage statistics through the Trackerbird library, where TBConfig holds
 * configuration and TBApp records events. StartTracking must run first: it prepares a working
 * folder under the temp path, builds the configuration, then starts the tracker and its automatic
 * sync, stopping at the first step that does not return OK. Each event method maps one app action
 * to a category-and-value pair, or to a numeric or text event, and swallows exceptions so tracking
 * problems never reach the caller. StopTracking ends the sync and then the tracker, and
 * _appUseType is the only state kept between calls.
 */
using System;
using System.IO;
using System.Threading;
using Trackerbird.Tracker;
using USB2Cloud.BLTypes;
using USB2Cloud.UsageAnalytics.Interfaces;
using USB2Cloud.Utils;
using USB2Cloud.Utils.Logging;

namespace USB2Cloud.UsageAnalytics.Implementation
{
    public class TrackerbirdUsageAnalytics : IUsageAnalytics
    {
        protected const string CallHomeUrl = "<TRACKERBIRD_CALLHOME_URL>";
        protected const string ProductID = "<TRACKERBIRD_PRODUCT_ID>";
        /// <summary>
        /// Subfolder created under the temp folder for the tracker's files; the trailing separator
        /// makes the combined path name a directory.
        /// </summary>
        protected const string TrackerbirdFilesPath = "28655804-100C-41CB-AA81-CABF17ED32EB" + @"\";
        protected readonly ILog _logger;

        /// <summary>
        /// Event categories; each is paired with a value such as "yes" or "no", a provider name, or
        /// a count.
        /// </summary>
        protected const string App_ParameterUse_Cloud = "Configuration.Cloud";
        protected const string App_ParameterUse_BackupType = "Configuration.BackupType";
        protected const string App_ParameterUse_Language = "Configuration.Language";
        protected const string App_ParameterUse_DriveSecurity = "Configuration.DriveSecurity";
        protected const string App_ParameterUse_Encryption = "Configuration.Encryption";
        protected const string App_ParameterUse_AutoUpdates = "Configuration.AutoUpdates";

        protected const string App_ParameterUse_WhatToBackup = "Configuration.WhatToBackup";
        protected const string App_ParameterUse_WhatNotToBackup = "Configuration.WhatNotToBackup";

        protected const string App_UpdateCheckEvent = "App.UpdateCheck";
        protected const string App_UpdateCheck_Auto = "auto";
        protected const string App_UpdateCheck_Manual = "manual";

        protected const string App_UpdateEvent = "App.Update";
        protected const string App_Update_Agreed = "agreed";
        protected const string App_Update_Rejected = "rejected";

        /// <summary>
        /// Shared values for on/off settings, one-off actions and failures.
        /// </summary>
        protected const string GeneralValue_Yes = "yes";
        protected const string GeneralValue_No = "no";
        protected const string GeneralValue_Called = "called";
        protected const string GeneralValue_Failed = "failed";

        protected const string App_DriveResetEvent = "App.DriveReset";
        protected const string App_ExceptionEvent = "App.Exception";
        protected const string App_CloudSignUpEvent = "App.CloudSignUp";

        protected const string App_CloudSignInEvent = "App.CloudSignIn";
        protected const string App_SignOutAndExitEvent = "App.SignOutAndExit";
        protected const string InfoSection_CloudAvailableSpace = "Info.CloudAvailableSpace";
        protected const string Backup_StartedEvent = "Backup.Started";
        protected const string Backup_CompletedEvent = "Backup.Completed";
        protected const string Backup_FailedEvent = "Backup.Failed";

        /// <summary>
        /// Numeric backup and restore figures go under a category formed as section, ".", provider
        /// name, with these strings as the event names.
        /// </summary>
        protected const string InfoSection_Backup = "Backup";
        protected const string Backup_Time = "Time";
        protected const string Backup_DataAmount = "DataAmount";

        protected const string Backup_FilesBackedUp = "FilesBackedUp";

        protected const string Backup_FailedDataAmount = "FailedDataAmount";
        protected const string Backup_FilesFailedToBackUp = "FilesFailedToBackUp";

        protected const string Restore_StartedEvent = "Restore.Started";
        protected const string Restore_StartedEventToDrive = "Restore.StartedToDrive";
        protected const string Restore_CompletedEvent = "Restore.Completed";
        protected const string Restore_CompletedEventToDrive = "Restore.CompletedToDrive";
        protected const string Restore_FailedEvent = "Restore.Failed";

        protected const string InfoSection_Restore = "Restore";
        protected const string Restore_Time = "Time";
        protected const string Restore_DataAmount = "DataAmount";
        protected const string Restore_FilesRestored = "FilesRestored";

        protected const string Restore_FailedDataAmount = "FailedDataAmount";
        protected const string Restore_FilesFailedToRestore = "FilesFailedToRestore";
        protected const string Drive = "Drive";
        protected const string Drive_SerialNumber = "SerialNumber";

        /// <summary>
        /// Last licence state sent; it is null until the first App_LicenseInfo call, so that first
        /// call always reaches the tracker.
        /// </summary>
        private AppUseType? _appUseType = null;

        public TrackerbirdUsageAnalytics(ILog logger)
        {
            _logger = logger;
        }

        public void StartTracking(string driveManufacturer)
        {
            var version = AppVersionHelper.Version;

            try
            {
                var basePath = Path.GetTempPath();

                // Guarantees a trailing separator: "C:\Temp" becomes "C:\Temp\", while "C:\Temp\"
                // and an empty string are left unchanged.
                var trackerBasePath =
                    (basePath.Length > 0 && basePath[basePath.Length - 1] != Path.DirectorySeparatorChar)
                        ? (basePath + Path.DirectorySeparatorChar)
                        : basePath;

                var filePath = Path.Combine(trackerBasePath, TrackerbirdFilesPath);

                // Creates the folder and any missing parents before the tracker is pointed at it;
                // does nothing if the folder already exists.
                Directory.CreateDirectory(filePath);

                // Each setup step returns a GenericReturn. Any value other than OK is logged and
                // ends setup, so later steps, including starting the tracker, never run.
                var resultSetFilePath = TBConfig.SetFilePath(filePath);
                if (resultSetFilePath != GenericReturn.OK)
                {
                    _logger.Log("Could not set path for usage statistics tracking: {0}", resultSetFilePath);
                    return;
                }

                var resultCreateConfig = TBConfig.CreateConfig(CallHomeUrl, ProductID,
                    version.ToString(),
                    version.Build.ToString(), false);
                if (resultCreateConfig != GenericReturn.OK)
                {
                    _logger.Log("Could not create config for usage statistics tracking: {0}", resultCreateConfig);
                    return;
                }

                // Custom property slot 2 carries the drive manufacturer; App_Start later fills
                // slot 1 with the external IP address.
                var resultSetProductInfo = TBConfig.SetCustomProperty(2,
                    driveManufacturer);

                if (resultSetProductInfo != GenericReturn.OK)
                {
                    _logger.Log("Could not create config for usage statistics tracking: {0}", resultSetProductInfo);
                    return;
                }

                var resultStart = TBApp.Start(true, true);

                if (resultStart != GenericReturn.OK)
                {
                    _logger.Log("Could not start usage statistics tracking: {0}", resultStart);
                    return;
                }

                // Last step, so a failure here is only logged and the tracker stays started
                // without automatic sync.
                var resultStartAutoSync = TBApp.StartAutoSync(true);

                if (resultStartAutoSync != GenericReturn.OK)
                {
                    _logger.Log("Could not start auto sync usage statistics tracking: {0}", resultStartAutoSync);
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example from creating the folder, is logged with its details,
                // and setup ends without rethrowing.
                _logger.Log("Exception on starting usage statistics tracking:");
                _logger.Log(ex);
            }
        }

        public void StopTracking()
        {
            try
            {
                // Sync is stopped before the tracker. A failure here is only logged, and the
                // tracker is still stopped.
                var resultStopAutoSync = TBApp.StopAutoSync();

                if (resultStopAutoSync != GenericReturn.OK)
                {
                    _logger.Log("Could not stop auto sync usage statistics tracking: {0}", resultStopAutoSync);
                }

                var resultStop = TBApp.Stop(true);
                if (resultStop != GenericReturn.OK)
                {
                    _logger.Log("Could not stop usage statistics tracking: {0}", resultStop);
                }
            }
            catch (Exception ex)
            {
                _logger.Log("Exception on stopping usage statistics tracking:");
                _logger.Log(ex);
            }
        }

        /// <summary>
        /// Sends a startup snapshot of the settings, sets the product language and records the
        /// drive serial number. It then fills custom property 1 on a separate thread so the caller
        /// does not wait for the network lookup. Any exception in the synchronous part is
        /// discarded.
        /// </summary>
        public void App_Start(string driveSerialNumber, CloudType cloudType, BackupType backupType, string language,
                              bool bDriveSecurity, bool bEncryption, bool bAutoUpdates, string[] foldersNotToBackup)
        {
            try
            {
                // Reduces the excluded list to root folders via IOUtils; the length of this result
                // is the count reported below.
                string[] notBackupRootsOnly = IOUtils.CollectRootFoldersOnly(foldersNotToBackup);

                TBApp.EventTrack(App_ParameterUse_Cloud, cloudType.ToString());
                TBApp.EventTrack(App_ParameterUse_BackupType, backupType.ToString());

                TBApp.EventTrack(App_ParameterUse_DriveSecurity, bDriveSecurity ? GeneralValue_Yes : GeneralValue_No);
                TBApp.EventTrack(App_ParameterUse_Encryption, bEncryption ? GeneralValue_Yes : GeneralValue_No);
                TBApp.EventTrack(App_ParameterUse_AutoUpdates, bAutoUpdates ? GeneralValue_Yes : GeneralValue_No);

                // With excluded roots, a numeric event carries their count, e.g. three roots give
                // value 3; with none, the plain value "no" is sent.
                if (notBackupRootsOnly.Length > 0)
                {
                    TBApp.EventTrackNum(App_ParameterUse_WhatNotToBackup, GeneralValue_Yes, notBackupRootsOnly.Length);
                }
                else
                {
                    TBApp.EventTrack(App_ParameterUse_WhatNotToBackup, GeneralValue_No);
                }

                // The language goes into the configuration, not into an event.
                TBConfig.SetProductLanguage(language);

                //track drive connection
                var result = TBApp.EventTrackTxt(Drive, Drive_SerialNumber, driveSerialNumber);
                // The serial number is sent as a text event under category "Drive" and name
                // "SerialNumber". A non-OK result is logged, while an exception here falls to the
                // silent catch below.
                if (result != GenericReturn.OK)
                {
                    _logger.Log("Could not track DriveConnected: {0}", result);
                }

                // The lookup catches its own exceptions, because an unhandled exception on a
                // thread ends the process. The thread is not marked as background, so it can keep
                // the process alive until the lookup returns.
                var getIPThread = new Thread(() =>
                    {
                        try
                        {
                            var ip = Utils.Web.WebImplementation.GetMyExternalIP();
                            TBConfig.SetCustomProperty(1, ip);
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    });

                getIPThread.Start();
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Track drive connection
        /// </summary>
        public void TrackDriveConnected(string driveSerialNumber)
        {
            try
            {
                // Sends the same text event that App_Start sends. Unlike most methods here, both a
                // non-OK result and an exception message are logged.
                var result = TBApp.EventTrackTxt(Drive, Drive_SerialNumber, driveSerialNumber);
                if (result != GenericReturn.OK)
                {
                    _logger.Log("Could not track DriveConnected: {0}", result);
                }
            }
            catch (Exception ex)
            {
                _logger.Log("Could not track DriveConnected: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Sends the licence state only when it differs from the last one passed. The cache is
        /// updated before the call, so repeating a value whose send threw does not resend it.
        /// </summary>
        public void App_LicenseInfo(AppUseType appUseType)
        {
            if (_appUseType == appUseType)
                return;
            _appUseType = appUseType;
            try
            {
                // Licensed maps to Purchased, Trial to Evaluation and anything else to Unknown.
                // The two flags are true for Expired and Licensed respectively, so Expired gives
                // (Unknown, true, false) and Licensed gives (Purchased, false, true).
                var licenseType = (appUseType == AppUseType.Licensed)
                    ? KeyType.Purchased
                    : (appUseType == AppUseType.Trial)
                        ? KeyType.Evaluation
                        : KeyType.Unknown;
                TBApp.SetLicense(licenseType, appUseType == AppUseType.Expired, appUseType == AppUseType.Licensed);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Cloud type setting changed
        /// </summary>
        public void App_SettingsChange_CloudType(CloudType cloudType)
        {
            try
            {
                // Uses the same category as the startup snapshot, so a change and the snapshot are
                // counted under one name.
                TBApp.EventTrack(App_ParameterUse_Cloud, cloudType.ToString());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// What to backup/not to backup setting changed
        /// </summary>
        public void App_SettingsChange_WhatToBackup(string[] foldersToBackup, string[] foldersNotToBackup)
        {
            try
            {
                // Each list is reported on its own: a non-empty list sends its length as a numeric
                // value with "yes", and an empty one sends "no". For example, 2 included and 0
                // excluded folders give a count of 2 and a "no".
                if (foldersToBackup.Length > 0)
                {
                    TBApp.EventTrackNum(App_ParameterUse_WhatToBackup, GeneralValue_Yes, foldersToBackup.Length);
                }
                else
                {
                    TBApp.EventTrack(App_ParameterUse_WhatToBackup, GeneralValue_No);
                }

                if (foldersNotToBackup.Length > 0)
                {
                    TBApp.EventTrackNum(App_ParameterUse_WhatNotToBackup, GeneralValue_Yes, foldersNotToBackup.Length);
                }
                else
                {
                    TBApp.EventTrack(App_ParameterUse_WhatNotToBackup, GeneralValue_No);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Language setting changed
        /// </summary>
        public void App_SettingsChange_Language(string language)
        {
            try
            {
                // Updates the configured language rather than sending an event, as App_Start does.
                TBConfig.SetProductLanguage(language);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Drive security setting changed
        /// </summary>
        public void App_SettingsChange_DriveSecurity(bool bDriveSecurity)
        {
            try
            {
                // Same category and yes/no value as the startup snapshot.
                TBApp.EventTrack(App_ParameterUse_DriveSecurity, bDriveSecurity ? GeneralValue_Yes : GeneralValue_No);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Encryption setting changed
        /// </summary>
        public void App_SettingsChange_Encryption(bool bEncryption)
        {
            try
            {
                TBApp.EventTrack(App_ParameterUse_Encryption, bEncryption ? GeneralValue_Yes : GeneralValue_No);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Auto updates setting changed
        /// </summary>
        public void App_SettingsChange_AutoUpdates(bool bAutoUpdates)
        {
            try
            {
                TBApp.EventTrack(App_ParameterUse_AutoUpdates, bAutoUpdates ? GeneralValue_Yes : GeneralValue_No);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Update check action called
        /// </summary>
        public void App_UpdateCheck(bool bManual)
        {
            try
            {
                // Manual and automatic checks share one category and differ only in value.
                TBApp.EventTrack(App_UpdateCheckEvent, bManual ? App_UpdateCheck_Manual : App_UpdateCheck_Auto);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Exception on update check
        /// </summary>
        public void App_UpdateCheckFailed(string message)
        {
            try
            {
                // Shares the App.UpdateCheck category with the check itself, using the value
                // "failed".
                TBApp.EventTrack(App_UpdateCheckEvent, GeneralValue_Failed);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// New version download action called
        /// </summary>
        public void App_Update(bool bAgreed)
        {
            try
            {
                // Agreed, rejected and failed downloads all share the App.Update category.
                TBApp.EventTrack(App_UpdateEvent, bAgreed ? App_Update_Agreed : App_Update_Rejected);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Exception during downloading new version
        /// </summary>
        public void App_UpdateFailed(string message)
        {
            try
            {
                TBApp.EventTrack(App_UpdateEvent, GeneralValue_Failed);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Drive reset action called
        /// </summary>
        public void App_DriveReset()
        {
            try
            {
                // A fixed value, so each reset counts as one occurrence of the category.
                TBApp.EventTrack(App_DriveResetEvent, GeneralValue_Called);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Exception occured
        /// </summary>
        public void App_Exception(string className, string methodName, Exception app_exception)
        {
            try
            {
                // Forwards the class name, method name and exception to the tracker's exception
                // tracking; an exception from that call is discarded.
                TBApp.ExceptionTrack(className, methodName, app_exception);
            }
            catch (Exception ex2)
            {
                ex2.ToString();
            }
        }

        /// <summary>
        /// New user signed up on BL
        /// </summary>
        public void App_CloudSingUp(CloudType cloudType)
        {
            try
            {
                // Sign-up, sign-in and sign-out each use their own category, with the provider
                // name as the value.
                TBApp.EventTrack(App_CloudSignUpEvent, cloudType.ToString());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// User signed in to BL
        /// </summary>
        public void App_CloudSingIn(CloudType cloudType)
        {
            try
            {
                TBApp.EventTrack(App_CloudSignInEvent, cloudType.ToString());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// User signed out of BL
        /// </summary>
        public void App_SignOutAndExit(CloudType cloudType)
        {
            try
            {
                TBApp.EventTrack(App_SignOutAndExitEvent, cloudType.ToString());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Info on available free space in cloud service
        /// </summary>
        public void Info_CloudAvailableSpace(CloudType cloudType, long cloudAvailableSpace)
        {
            try
            {
                // Numeric event under "Info.CloudAvailableSpace", named by the provider, carrying
                // the space figure as passed.
                TBApp.EventTrackNum(InfoSection_CloudAvailableSpace, cloudType.ToString(), cloudAvailableSpace);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Backup started
        /// </summary>
        public void Backup_Started(CloudType cloudType)
        {
            try
            {
                // The provider name is the value, so starts can be counted per provider.
                TBApp.EventTrack(Backup_StartedEvent, cloudType.ToString());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Backup completed
        /// </summary>
        public void Backup_Completed(CloudType cloudType, TimeSpan backupTime, int filesToBackup,
                                     int filesAddedToCloud, long addedFilesSize, int filesUpdatedOnCloud,
                                     long updatedFilesSize, int filesFailed, long filesFailedSize)
        {
            try
            {
                // One plain event marks the completion. The figures follow as numeric events under
                // "Backup." plus the provider, e.g. "Backup.Amazon".
                TBApp.EventTrack(Backup_CompletedEvent, cloudType.ToString());
                // Duration is sent in seconds as a fraction: a span of 1 minute 30.5 seconds is
                // sent as 90.5.
                TBApp.EventTrackNum(InfoSection_Backup + "." + cloudType, Backup_Time, backupTime.TotalSeconds);
                // Added and updated files count together, e.g. 10 added plus 5 updated gives 15;
                // the next call sums the two sizes the same way.
                TBApp.EventTrackNum(InfoSection_Backup + "." + cloudType, Backup_FilesBackedUp,
                                    filesAddedToCloud + filesUpdatedOnCloud);
                TBApp.EventTrackNum(InfoSection_Backup + "." + cloudType, Backup_DataAmount,
                                    addedFilesSize + updatedFilesSize);

                // Failure figures are sent only when at least one file failed, so a clean run adds
                // no zero entries.
                if (filesFailed > 0)
                {
                    TBApp.EventTrackNum(InfoSection_Backup + "." + cloudType, Backup_FilesFailedToBackUp, filesFailed);
                    TBApp.EventTrackNum(InfoSection_Backup + "." + cloudType, Backup_FailedDataAmount, filesFailedSize);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Backup failed
        /// </summary>
        public void Backup_Failed(CloudType cloudType, string message)
        {
            try
            {
                TBApp.EventTrack(Backup_FailedEvent, cloudType.ToString());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Restore started
        /// </summary>
        public void Restore_Started(CloudType cloudType, DriveType restoreTarget)
        {
            try
            {
                // Sends two events: the provider under Restore.Started and the target drive type
                // under Restore.StartedToDrive.
                TBApp.EventTrack(Restore_StartedEvent, cloudType.ToString());
                TBApp.EventTrack(Restore_StartedEventToDrive, restoreTarget.ToString());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Restore completed
        /// </summary>
        public void Restore_Completed(CloudType cloudType, DriveType restoreTarget, TimeSpan restoreTime,
                                      int filesToRestore, int filesRestored, long filesRestoredSize, int filesFailed)
        {
            try
            {
                // The provider name goes out under "Restore.Completed" and the target drive type
                // under "Restore.CompletedToDrive". The figures follow under "Restore." plus the
                // provider.
                TBApp.EventTrack(Restore_CompletedEvent, cloudType.ToString());
                TBApp.EventTrack(Restore_CompletedEventToDrive, restoreTarget.ToString());
                // Restore duration is sent in seconds as a fraction, as for backups.
                TBApp.EventTrackNum(InfoSection_Restore + "." + cloudType, Restore_Time, restoreTime.TotalSeconds);
                TBApp.EventTrackNum(InfoSection_Restore + "." + cloudType, Restore_FilesRestored, filesRestored);
                TBApp.EventTrackNum(InfoSection_Restore + "." + cloudType, Restore_DataAmount, filesRestoredSize);
                // The failed count is sent only when it is above zero.
                if (filesFailed > 0)
                {
                    TBApp.EventTrackNum(InfoSection_Restore + "." + cloudType, Restore_FilesFailedToRestore, filesFailed);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Restore failed
        /// </summary>
        public void Restore_Failed(CloudType cloudType, string message)
        {
            try
            {
                // The provider name is the value, as in the other failure events.
                TBApp.EventTrack(Restore_FailedEvent, cloudType.ToString());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
    }
}
