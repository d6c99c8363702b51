using System.IO;
using USB2Cloud.ExternalLauncher;

namespace USB2Cloud.AppUpdateRoutines
{
    public static class InstallerHelper
    {
        /// <summary>
        /// Left in the drive root by the app when its licence agreement is declined.
        /// </summary>
        public const string UlaDeclinedMarkerFileName = "ULADeclined.dat";

        public static bool CheckIfUlaDeclinedEarlier(char driveLetter)
        {
            return File.Exists(ExternalLauncherCore.GetFullPath(driveLetter, UlaDeclinedMarkerFileName));
        }
    }
}
