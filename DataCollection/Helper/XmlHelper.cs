/*
 * Serializes task data into XML files inside a given directory: the DataToCollect options as
 * Metadata.xml and the request settings as RequestInfo.xml. Each call overwrites any existing file
 * of that name, and the directory must already exist or StreamWriter throws.
 */
using DataCollection.Parsers;
using System;
using System.IO;
using System.Xml.Serialization;

namespace DataCollection.Helper
{
    public class XmlHelper
    {   
        public static void WriteTaskMetadata(string dir, DataToCollect dataToCollect)
        {
            string serverList = Path.Combine(dir, "Metadata.xml");

           XmlSerializer xs = new XmlSerializer(typeof(DataToCollect));
            using (TextWriter writer = new StreamWriter(serverList))
            {
                xs.Serialize(writer, dataToCollect);
            }
        }

        public static void WriteServerList(string dir, ParserXmlRequestInfo settings)
        {
            string serverList = Path.Combine(dir, "RequestInfo.xml");

            XmlSerializer xs = new XmlSerializer(typeof(ParserXmlRequestInfo));
            using (TextWriter writer = new StreamWriter(serverList))
            {
                xs.Serialize(writer, settings);
            }
        }

        static string _currentExeDir = AppDomain.CurrentDomain.BaseDirectory;
    }
}
