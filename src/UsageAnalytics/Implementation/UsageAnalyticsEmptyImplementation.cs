/*
 * Implements every IUsageAnalytics member with an empty body, so code can call the tracker
 * unconditionally while nothing is recorded, sent or logged. UsageAnalytics.Instance hands out one
 * shared instance of it whenever tracking is disabled or not started. This keeps callers free of
 * null and state checks.
 */
using System;
using System.IO;
using USB2Cloud.BLTypes;
using USB2Cloud.UsageAnalytics.Interfaces;

namespace USB2Cloud.UsageAnalytics.Implementation
{
    /// <summary>
    /// Holds no state, so the single shared instance can serve every caller and thread.
    /// </summary>
    public class UsageAnalyticsEmptyImplementation : IUsageAnalytics
    {
        /// <summary>
        /// Starts nothing: calling this leaves UsageAnalytics.IsStarted false, since only
        /// UsageAnalytics.StartTracking creates the live tracker.
        /// </summary>
        public void StartTracking(string driveManufacturer)
        {
        }
        public void StopTracking()
        {
        }
        /// <summary>
        /// Ignores all arguments, including null arrays, so no input here can throw.
        /// </summary>
        public void App_Start(string driveSerialNumber, CloudType cloudType, BackupType backupType, string language,
                              bool bDriveSecurity, bool bEncryption, bool bAutoUpdates, string[] foldersNotToBackup)
        {
        }
        public void TrackDriveConnected(string driveSerialNumber)
        {
        }
        public void App_LicenseInfo(AppUseType appUseType)
        {
        }
        public void App_SettingsChange_CloudType(CloudType cloudType)
        {
        }
        public void App_SettingsChange_WhatToBackup(string[] foldersToBackup, string[] foldersNotToBackup)
        {
        }
        public void App_SettingsChange_Language(string language)
        {
        }
        public void App_SettingsChange_DriveSecurity(bool bDriveSecurity)
        {
        }
        public void App_SettingsChange_Encryption(bool bEncryption)
        {
        }
        public void App_SettingsChange_AutoUpdates(bool bAutoUpdates)
        {
        }
        public void App_UpdateCheck(bool bManual)
        {
        }
        public void App_UpdateCheckFailed(string message)
        {
        }
        public void App_Update(bool bAgreed)
        {
        }
        public void App_UpdateFailed(string message)
        {
        }
        public void App_DriveReset()
        {
        }
        /// <summary>
        /// Drops the exception unrecorded; exceptions reported while tracking is off are not kept
        /// for later.
        /// </summary>
        public void App_Exception(string className, string methodName, Exception ex)
        {
        }
        public void App_CloudSingUp(CloudType cloudType)
        {
        }
        public void App_CloudSingIn(CloudType cloudType)
        {
        }
        public void App_SignOutAndExit(CloudType cloudType)
        {
        }
        public void Info_CloudAvailableSpace(CloudType cloudType, long cloudAvailableSpace)
        {
        }
        public void Backup_Started(CloudType cloudType)
        {
        }
        /// <summary>
        /// Figures passed while tracking is disabled are discarded rather than queued, so enabling
        /// tracking later starts from nothing.
        /// </summary>
        public void Backup_Completed(CloudType cloudType, TimeSpan backupTime, int filesToBackup,
                                     int filesAddedToCloud, long addedFilesSize, int filesUpdatedOnCloud,
                                     long updatedFilesSize, int filesFailed, long filesFailedSize)
        {
        }
        public void Backup_Failed(CloudType cloudType, string message)
        {
        }
        public void Restore_Started(CloudType cloudType, DriveType restoreTarget)
        {
        }
        public void Restore_Completed(CloudType cloudType, DriveType restoreTarget, TimeSpan restoreTime,
                                      int filesToRestore, int filesRestored, long filesRestoredSize, int filesFailed)
        {
        }
        public void Restore_Failed(CloudType cloudType, string message)
        {
        }
    }
}
