/*
 * Wraps XmlSerializer for a reference type T. Load and Save handle whole files, while the chunk
 * methods read or write one object on a reader or writer that the caller owns and keeps open.
 */
namespace Essential.Core
{
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    public static class XmlSerializationHelper
    {
        public static T Load<T>(string file) where T: class
        {
            using (XmlReader xmlReader = XmlReader.Create(file))
            {
                var serializer = new XmlSerializer(typeof(T));
                // The as cast gives null instead of throwing when the deserialized result is not a
                // T.
                return serializer.Deserialize(xmlReader) as T;
            }
        }

        public static void Save<T>(string file, T model) where T : class
        {
            // Output is UTF-8, indented by one space; XmlWriter.Create with a path creates the
            // file or overwrites an existing one.
            var settings = new XmlWriterSettings {
                                                    Encoding = Encoding.UTF8, 
                                                    Indent = true, 
                                                    IndentChars = " "
                                                 };

            using (XmlWriter xmlWriter = XmlWriter.Create(file, settings))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(xmlWriter, model);
            }
        }

        public static void SaveChunck<T>(XmlWriter xmlWriter, T model) where T: class
        {
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(xmlWriter, model);
        }

        public static T LoadChunck<T>(XmlReader xr) where T : class
        {
            var serializer = new XmlSerializer(typeof(T));
            return serializer.Deserialize(xr) as T;
        }
            
    }
}
