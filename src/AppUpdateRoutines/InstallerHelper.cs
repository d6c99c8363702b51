using System.IO;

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
            string driveRootPath = driveLetter.ToString() + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar;
            return File.Exists(Path.Combine(driveRootPath, UlaDeclinedMarkerFileName));
        }
    }
}
