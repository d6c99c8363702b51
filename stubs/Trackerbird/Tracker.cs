/*
 * STAND-IN for the vendor's usage-tracking SDK (not served by any registry). It sends nothing:
 * it keeps the configuration in memory and, once a folder is set, appends one line per call to
 * events.log in that folder, fields separated by '|'. Events fail before Start, and everything
 * fails before SetFilePath.
 */
using System;
using System.IO;
using System.Linq;

namespace Trackerbird.Tracker
{
    public enum GenericReturn
    {
        OK,
        PathNotSet,
        InvalidPath,
        ConfigNotCreated,
        NotStarted,
        AlreadyStarted
    }

    public enum KeyType
    {
        Unknown,
        Evaluation,
        Purchased
    }

    public static class TBConfig
    {
        private static readonly object _lock = new object();
        internal static string FilePath;
        internal static bool ConfigCreated;

        public static GenericReturn SetFilePath(string path)
        {
            if (!Directory.Exists(path))
                return GenericReturn.InvalidPath;
            FilePath = path;
            return GenericReturn.OK;
        }

        public static GenericReturn CreateConfig(string callHomeUrl, string productId, string productVersion, string productBuildNumber, bool multiSessionEnabled)
        {
            var result = Write("CreateConfig", callHomeUrl, productId, productVersion, productBuildNumber, multiSessionEnabled);
            ConfigCreated = result == GenericReturn.OK;
            return result;
        }

        public static GenericReturn SetCustomProperty(int index, string value)
        {
            return ConfigCreated ? Write("SetCustomProperty", index, value) : GenericReturn.ConfigNotCreated;
        }

        public static GenericReturn SetProductLanguage(string language)
        {
            return ConfigCreated ? Write("SetProductLanguage", language) : GenericReturn.ConfigNotCreated;
        }

        internal static GenericReturn Write(string call, params object[] fields)
        {
            lock (_lock)
            {
                if (FilePath == null)
                    return GenericReturn.PathNotSet;
                File.AppendAllText(Path.Combine(FilePath, "events.log"), string.Join("|", new object[] { call }.Concat(fields)) + Environment.NewLine);
                return GenericReturn.OK;
            }
        }
    }

    public static class TBApp
    {
        private static bool _started;
        private static bool _autoSync;

        public static GenericReturn Start(bool startSessionDefault, bool autoSyncDefault)
        {
            if (!TBConfig.ConfigCreated)
                return GenericReturn.ConfigNotCreated;
            if (_started)
                return GenericReturn.AlreadyStarted;
            _started = true;
            return TBConfig.Write("Start");
        }

        public static GenericReturn Stop(bool syncOnStop)
        {
            if (!_started)
                return GenericReturn.NotStarted;
            _started = false;
            _autoSync = false;
            return TBConfig.Write("Stop");
        }

        public static GenericReturn StartAutoSync(bool syncOnStart)
        {
            if (!_started)
                return GenericReturn.NotStarted;
            _autoSync = true;
            return TBConfig.Write("StartAutoSync");
        }

        public static GenericReturn StopAutoSync()
        {
            if (!_autoSync)
                return GenericReturn.NotStarted;
            _autoSync = false;
            return TBConfig.Write("StopAutoSync");
        }

        public static GenericReturn EventTrack(string category, string eventName)
        {
            return Event("EventTrack", category, eventName);
        }

        public static GenericReturn EventTrackNum(string category, string eventName, double value)
        {
            return Event("EventTrackNum", category, eventName, value);
        }

        public static GenericReturn EventTrackTxt(string category, string eventName, string text)
        {
            return Event("EventTrackTxt", category, eventName, text);
        }

        public static GenericReturn SetLicense(KeyType keyType, bool keyExpired, bool keyActivated)
        {
            return Event("SetLicense", keyType, keyExpired, keyActivated);
        }

        public static GenericReturn ExceptionTrack(string className, string methodName, Exception ex)
        {
            return Event("ExceptionTrack", className, methodName, ex.GetType().Name, ex.Message);
        }

        private static GenericReturn Event(string call, params object[] fields)
        {
            return _started ? TBConfig.Write(call, fields) : GenericReturn.NotStarted;
        }
    }
}
