//------------------------------------------------------------------------------
// Strongly typed access to Resource.resx, in the form that the resource designer writes.
//------------------------------------------------------------------------------

namespace USB2Cloud.AppUpdateRoutines.Properties {
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    internal class Resource {

        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("USB2Cloud.AppUpdateRoutines.Properties.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>Could not check for a new version of USB-to-Cloud.</summary>
        internal static string CouldNotCheckForUpdatesDisplayText {
            get { return ResourceManager.GetString("CouldNotCheckForUpdatesDisplayText", Culture); }
        }

        /// <summary>Could not remove the previous installation files from the drive.</summary>
        internal static string CouldNotCleanDriveFilesDisplayText {
            get { return ResourceManager.GetString("CouldNotCleanDriveFilesDisplayText", Culture); }
        }

        /// <summary>Could not download the installation. Please check your internet connection.</summary>
        internal static string CouldNotDownloadInstallationDisplayText {
            get { return ResourceManager.GetString("CouldNotDownloadInstallationDisplayText", Culture); }
        }

        /// <summary>Could not format the drive.</summary>
        internal static string CouldNotFormatDriveDisplayText {
            get { return ResourceManager.GetString("CouldNotFormatDriveDisplayText", Culture); }
        }

        /// <summary>Could not run USB-to-Cloud from the drive.</summary>
        internal static string CouldNotRunDisplayText {
            get { return ResourceManager.GetString("CouldNotRunDisplayText", Culture); }
        }

        /// <summary>Could not update USB-to-Cloud.</summary>
        internal static string CouldNotUpdateDisplayText {
            get { return ResourceManager.GetString("CouldNotUpdateDisplayText", Culture); }
        }

        /// <summary>A new version of USB-to-Cloud is available.</summary>
        internal static string UpdateIsAvailableDisplayText {
            get { return ResourceManager.GetString("UpdateIsAvailableDisplayText", Culture); }
        }

        /// <summary>Your version of USB-to-Cloud is up to date.</summary>
        internal static string YourVersionIsCurrentDisplayText {
            get { return ResourceManager.GetString("YourVersionIsCurrentDisplayText", Culture); }
        }

        internal static Bitmap background_small {
            get { return (Bitmap)ResourceManager.GetObject("background_small", Culture); }
        }

        internal static Bitmap button_restore_1 {
            get { return (Bitmap)ResourceManager.GetObject("button_restore_1", Culture); }
        }

        internal static Bitmap button_restore_hover {
            get { return (Bitmap)ResourceManager.GetObject("button_restore_hover", Culture); }
        }

        internal static Bitmap close_btn_topright {
            get { return (Bitmap)ResourceManager.GetObject("close_btn_topright", Culture); }
        }

        internal static Bitmap close_btn_topright_hover {
            get { return (Bitmap)ResourceManager.GetObject("close_btn_topright_hover", Culture); }
        }

        internal static Bitmap help_btn_topright {
            get { return (Bitmap)ResourceManager.GetObject("help_btn_topright", Culture); }
        }

        internal static Bitmap help_btn_topright_hover {
            get { return (Bitmap)ResourceManager.GetObject("help_btn_topright_hover", Culture); }
        }

        internal static Bitmap loading {
            get { return (Bitmap)ResourceManager.GetObject("loading", Culture); }
        }

        internal static Bitmap restore {
            get { return (Bitmap)ResourceManager.GetObject("restore", Culture); }
        }
    }
}
