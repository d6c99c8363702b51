/*
 * Tells, for each cloud type, whether a running backup may be stopped: false for GoogleDrive, true
 * for every other type.
 */
namespace USB2Cloud.BLTypes
{
    public static class CloudTypeExtensions
    {
        public static bool IsSafeToStopBackupInProgress(this CloudType cloudType)
        {
            switch (cloudType)
            {
                case CloudType.GoogleDrive:
                    return false;

                default:
                    return true;
            }
        }
    }
}
