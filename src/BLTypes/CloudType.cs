/*
 * Enumerations of cloud providers, licence states and backup modes used across modules.
 */
namespace USB2Cloud.BLTypes
{
    public enum CloudType
    {
        GoogleDrive,
        Amazon
    }

    public enum AppUseType
    {
        Licensed,
        Trial,
        Expired
    }

    public enum BackupType
    {
        Manual,
        Automatic
    }
}
