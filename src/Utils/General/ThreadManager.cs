using System;
using System.Globalization;
using System.Threading;

namespace USB2Cloud.Utils.General
{
    public class ThreadManager
    {
        public static readonly ThreadManager Instance = new ThreadManager();

        /// <summary>
        /// Starts a background thread that formats and reads resources in the given culture.
        /// </summary>
        public Thread CreateAndStartThread(Action action, CultureInfo cultureInfo)
        {
            var thread = new Thread(() => action());
            thread.IsBackground = true;
            thread.CurrentCulture = cultureInfo;
            thread.CurrentUICulture = cultureInfo;
            thread.Start();
            return thread;
        }
    }
}
