using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace EPNetUtils.Helper
{
    public static class XMLHelper
    {
        public static string XMLSerialize<T>(T obj, bool omitXmlDeclaration, bool indent = false)
        {
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = omitXmlDeclaration, Indent = indent }))
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(writer, obj);
            return builder.ToString();
        }

        public static T XMLDeserializeObject<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static T XMLDeserializeObjectFromPath<T>(string path)
        {
            using (var reader = File.OpenRead(path))
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static string DataContractSerialize<T>(T obj, bool indent)
        {
            var serializer = new DataContractSerializer(typeof(T));
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(writer, obj);
            }
            return builder.ToString();
        }
    }
}
