using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools
{
    /// <summary>
    /// JSON for the saved runs and the web service payloads, XML for the setup file.
    /// </summary>
    public static class Serialize
    {
        public static string SerializeToJSon(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeFromJSon<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        public static T DeserializeFromXMLFile<T>(string filePath) where T : class
        {
            if (!File.Exists(filePath))
                return null;
            using (FileStream stream = File.OpenRead(filePath))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
