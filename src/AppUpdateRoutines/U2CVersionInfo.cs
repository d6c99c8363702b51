using System.Xml.Serialization;

namespace USB2Cloud.AppUpdateRoutines
{
    /// <summary>
    /// The update server's U2CVersionInfo.xml: the newest version and its installation files.
    /// </summary>
    [XmlRoot("U2CVersionInfo")]
    public class U2CVersionInfo
    {
        public string CurrentVersion { get; set; }
        public string InstallationFileName { get; set; }
        public string InstallationDotNetInstallExcludedFileName { get; set; }
        public string FullInstallationFileName { get; set; }
    }
}
