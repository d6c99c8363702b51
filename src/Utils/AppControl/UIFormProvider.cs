using System.Diagnostics;

namespace USB2Cloud.Utils.AppControl
{
    public static class UIFormProvider
    {
        public const string HelpPageUrl = "https://help.example/usb-to-cloud/";

        /// <summary>
        /// Opens the help page in the system's browser.
        /// </summary>
        public static void OpenHelpPage()
        {
            Process.Start(HelpPageUrl);
        }
    }
}
