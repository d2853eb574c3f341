using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace EPNetUtils.Helper
{
    public static class XMLHelper
    {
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
