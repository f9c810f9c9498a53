using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Common.OpenSaveFile
{
    /// <summary>
    /// Reads and writes an object as an XML file through XmlSerializer. The object's runtime type is serialized,
    /// so an interface-typed list (IList&lt;T&gt; holding a List&lt;T&gt;) works.
    /// </summary>
    public static class SerializerXML
    {
        #region Methods

        /// <summary>
        /// Writes oObject to sFileName with sRootName as the root element name.
        /// </summary>
        public static void SerializeToXMLFile<T>(T oObject, string sRootName, string sFileName)
        {
            XmlSerializer serializer = new XmlSerializer(oObject.GetType(), new XmlRootAttribute(sRootName));
            using (StreamWriter writer = new StreamWriter(sFileName))
            {
                serializer.Serialize(writer, oObject);
            }
        }

        /// <summary>
        /// Reads sFileName into a new object of oObject's runtime type, whatever the root element is named.
        /// Returns oObject when the file does not exist.
        /// </summary>
        public static T DeserializeFromXMLFile<T>(T oObject, string sFileName)
        {
            if (!File.Exists(sFileName))
            {
                return oObject;
            }

            XmlDocument document = new XmlDocument();
            document.Load(sFileName);
            XmlSerializer serializer = new XmlSerializer(oObject.GetType(), new XmlRootAttribute(document.DocumentElement.Name));
            using (XmlNodeReader reader = new XmlNodeReader(document.DocumentElement))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        #endregion
    }
}
