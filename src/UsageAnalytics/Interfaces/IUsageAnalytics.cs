/*
 * Declares every usage report the program can make: a tracking session opened by StartTracking and
 * closed by StopTracking, and in between reports on app start, settings changes, updates, cloud
 * sign-in and sign-out, and backup and restore outcomes. Callers depend only on this contract, so
 * the same calls work whichever implementation they are given.
 */
using System;
using System.IO;
using USB2Cloud.BLTypes;

namespace USB2Cloud.UsageAnalytics.Interfaces
{
    /// <summary>
    /// The app's usage events; UsageAnalytics.Instance hands out the live tracker or the empty one.
    /// </summary>
    public interface IUsageAnalytics
    {
        void StartTracking(string driveManufacturer);
        void StopTracking();
        /// <summary>
        /// Reports the whole settings picture at launch, while the App_SettingsChange_ members
        /// below each report one setting as it changes.
        /// </summary>
        void App_Start(string driveSerialNumber, CloudType cloudType, BackupType backupType, string language,
                       bool bDriveSecurity, bool bEncryption, bool bAutoUpdates, string[] foldersNotToBackup);
        void TrackDriveConnected(string driveSerialNumber);
        void App_LicenseInfo(AppUseType appUseType);
        void App_SettingsChange_CloudType(CloudType cloudType);
        /// <summary>
        /// Takes both the included and the excluded folder lists, unlike App_Start, which takes
        /// only the excluded ones.
        /// </summary>
        void App_SettingsChange_WhatToBackup(string[] foldersToBackup, string[] foldersNotToBackup);
        void App_SettingsChange_Language(string language);
        void App_SettingsChange_DriveSecurity(bool bDriveSecurity);
        void App_SettingsChange_Encryption(bool bEncryption);
        void App_SettingsChange_AutoUpdates(bool bAutoUpdates);
        void App_UpdateCheck(bool bManual);
        void App_UpdateCheckFailed(string message);
        void App_Update(bool bAgreed);
        void App_UpdateFailed(string message);
        void App_DriveReset();
        void App_Exception(string className, string methodName, Exception ex);
        void App_CloudSingUp(CloudType cloudType);
        void App_CloudSingIn(CloudType cloudType);
        void App_SignOutAndExit(CloudType cloudType);
        void Info_CloudAvailableSpace(CloudType cloudType, long cloudAvailableSpace);
        void Backup_Started(CloudType cloudType);
        /// <summary>
        /// Each count of added, updated and failed files comes with a long total size for the same
        /// files, and backupTime carries the duration.
        /// </summary>
        void Backup_Completed(CloudType cloudType, TimeSpan backupTime, int filesToBackup,
                              int filesAddedToCloud, long addedFilesSize, int filesUpdatedOnCloud,
                              long updatedFilesSize, int filesFailed, long filesFailedSize);
        void Backup_Failed(CloudType cloudType, string message);
        void Restore_Started(CloudType cloudType, DriveType restoreTarget);
        void Restore_Completed(CloudType cloudType, DriveType restoreTarget, TimeSpan restoreTime,
                               int filesToRestore, int filesRestored, long filesRestoredSize, int filesFailed);
        void Restore_Failed(CloudType cloudType, string message);
    }
}
