using System.IO;

namespace USB2Cloud.Utils.Web
{
    /// <summary>
    /// A file part for FormUpload: FileStream is sent when set, else FileBinaryContent.
    /// </summary>
    public class FileParameter
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public Stream FileStream { get; set; }
        public byte[] FileBinaryContent { get; set; }
    }
}
