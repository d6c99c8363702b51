/*
 * Holds the program-wide logger, which discards everything until code assigns another.
 */
namespace USB2Cloud.Utils.Logging
{
    public static class LogManager
    {
        public static ILog Logger { get; set; } = new NoLoggingLogger();
    }
}
