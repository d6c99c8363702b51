using System;
using USB2Cloud.AppUpdateRoutines;

namespace USB2Cloud.Utils.AppControl
{
    /// <summary>
    /// Ends the program, as the installer's Close button does.
    /// </summary>
    public class AppExitImplementation : IAppExitFunctionality
    {
        public void AppExit()
        {
            Environment.Exit(0);
        }
    }
}
