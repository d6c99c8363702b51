/*
 * Holds a cloud account's used and total quota in bytes and renders it as text such as "1.5 GB
 * free of 2 GB", using a long extension that picks a binary unit.
 */
namespace USB2Cloud.BLTypes
{
    public class CloudSpaceInfo
    {
        public CloudSpaceInfo(long quotaBytesUsed, long quotaBytesTotal)
        {
            QuotaBytesUsed = quotaBytesUsed;
            QuotaBytesTotal = quotaBytesTotal;
        }


        public long QuotaBytesUsed
        {
            get;
            protected set;
        }

        public long QuotaBytesTotal
        {
            get;
            protected set;
        }

        /// <summary>
        /// Free space is total minus used: a total of 2147483648 with 536870912 used gives "1.5 GB
        /// free of 2 GB".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} free of {1}", (QuotaBytesTotal - QuotaBytesUsed).ToSpaceDisplayString(), QuotaBytesTotal.ToSpaceDisplayString());
        }
    }

    public static class CloudSpaceInfoExtensions
    {
        /// <summary>
        /// Divides by the largest unit the value strictly exceeds and keeps up to two decimals in
        /// the current culture; 1024 or less is returned with no unit.
        /// </summary>
        public static string ToSpaceDisplayString(this long bytes)
        {
            if (bytes > 1099511627776) //1TB
            { return (bytes / 1099511627776.0).ToString("0.##") + " TB"; }
            if (bytes > 1073741824) //1GB
            { return (bytes / 1073741824.0).ToString("0.##") + " GB"; }
            if (bytes > 1048576) //1MB
            { return (bytes / 1048576.0).ToString("0.##") + " MB"; }
            if (bytes > 1024) //1KB
            { return (bytes / 1024.0).ToString("0.##") + " KB"; }
            return bytes.ToString("0.##");
        }
    }
}
