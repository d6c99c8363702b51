using System;
using System.IO;
using System.Xml.Serialization;

namespace USB2Cloud.Utils.Xml
{
    public static class XmlHelper
    {
        /// <summary>
        /// Null, with the reason in errorMessage, when the text does not deserialize as T.
        /// </summary>
        public static T GetObjectFromXml<T>(string xml, out string errorMessage) where T : class
        {
            try
            {
                using (var reader = new StringReader(xml))
                {
                    errorMessage = "";
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.InnerException != null ? ex.Message + " " + ex.InnerException.Message : ex.Message;
                return null;
            }
        }
    }
}
