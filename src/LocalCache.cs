/*
 * Holds name/value pairs for the data directory's localCache.db file. insertElement appends
 * elements to an in-memory cache root, save passes that document's OuterXml to Encryption, and
 * selectElements reads the decrypted file afresh on each call. The in-memory document starts empty
 * and is never loaded from the file.
 */
using SMKCOM;
using System;
using System.IO;
using System.Xml;

namespace BraveRio.Net
{
    public class LocalCache
    {
        private XmlDocument doc;
        private String filename;
        public sfmConfig config = new sfmConfig();

        public LocalCache()
        {
            filename = config.getConfig("dataDir") + "\\localCache.db";
            doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));
            doc.AppendChild(doc.CreateElement("cache"));
        }

        /// <summary>
        /// Returns 0 on success, or 1 when CreateElement rejects the name with an XmlException, for
        /// example one starting with a digit. Inserting the same name twice adds a second element
        /// rather than replacing the first.
        /// </summary>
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
            return Encryption.WriteEncryptedFile(filename,doc.OuterXml);
        }
        public String selectElements(String itemName)
        {
            if (File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Encryption.ReadEncryptedFile(filename));
                XmlNodeList nl = doc.GetElementsByTagName(itemName);

                if (nl.Count > 0)
                {
                    // With duplicate names this is the first match in document order, so the value
                    // inserted earliest wins.
                    return nl.Item(0).InnerText;
                }
                else
                {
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
