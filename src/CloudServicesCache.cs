/*
 * Keeps name/value pairs as child elements under a cache root in an in-memory XML document, hands
 * the whole document to Encryption on save, and answers lookups by decrypting and parsing the file
 * on disk. Lookups never read the in-memory document, so an inserted value can be found only after
 * save has run. The file path is built from the dataDir setting of a new sfmConfig.
 */
using SMKCOM;
using System;
using System.IO;
using System.Xml;
namespace BraveRio.Net
{
    public class CloudServicesCache
    {
        private XmlDocument doc;
        private String filename;
        public sfmConfig config = new sfmConfig();

        public CloudServicesCache()
        {
            // When dataDir is absent getConfig returns null, and string concatenation treats it as
            // empty, so the path then starts with the backslash.
            filename = config.getConfig("dataDir") + "\\CloudServices\\cloudServices.db";
            doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));
            doc.AppendChild(doc.CreateElement("cache"));
        }

        public int insertElement(String name, String value)
        {
            try
            {
                XmlElement element = doc.CreateElement(name);
                element.AppendChild(doc.CreateTextNode(value));
                doc.DocumentElement.AppendChild(element);
            }
            catch (XmlException ex)
            {
                Console.WriteLine("Error al insertar linea en el XML: " + ex.Message);
                return 1;
            }
            return 0;
        }

        public bool save()
        {
            return Encryption.WriteEncryptedFile(filename, doc.OuterXml);
        }
        public String selectElements(String itemName)
        {
            if (File.Exists(filename))
            {
                // This local hides the field, so only the saved file is searched.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Encryption.ReadEncryptedFile(filename));
                XmlNodeList nl = doc.GetElementsByTagName(itemName);

                if (nl.Count > 0)
                {
                    return nl.Item(0).InnerText;
                }
                else
                {
                    // A missing tag and a missing file both give the string "false".
                    return "false";
                }
            }
            else
            {
                return "false";
            }
        }
    }
}
