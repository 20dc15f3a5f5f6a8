// Stand-in for XML of the maker's SMKCOM library: reads elements of an XML text, whatever their namespace,
// and turns an XML text into a SOAP message with an XSLT file.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace SMKCOM
{
    public class XML
    {
        /// <summary>
        /// Texto del primer elemento con ese nombre, "false" si no lo hay
        /// </summary>
        public static string getElement(string xml, string name)
        {
            XmlNodeList nodes = load(xml).GetElementsByTagName(name, "*");
            return nodes.Count > 0 ? nodes[0].InnerText : "false";
        }

        /// <summary>
        /// Texto del elemento si es un número entero, si no "0"
        /// </summary>
        public static string getInteger(string xml, string name)
        {
            string value = getElement(xml, name);
            long number;
            return long.TryParse(value, out number) ? value : "0";
        }

        /// <summary>
        /// Hijos "child" del primer elemento "parent" (todos si child es ""): su XML con mode "S",
        /// sus textos separados por comas con mode "L"; "false" si no existe parent
        /// </summary>
        public static string getChildElement(string xml, string parent, string child, string mode)
        {
            XmlNodeList parents = load(xml).GetElementsByTagName(parent, "*");
            if (parents.Count == 0)
            {
                return "false";
            }

            List<string> children = new List<string>();
            foreach (XmlNode node in parents[0].ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && (child == "" || node.LocalName == child))
                {
                    children.Add(mode == "S" ? node.OuterXml : node.InnerText);
                }
            }
            return mode == "S" ? string.Concat(children) : string.Join(",", children);
        }

        /// <summary>
        /// Aplica la plantilla XSLT al XML y devuelve el resultado escrito en esa codificación
        /// </summary>
        public static string buildSOAPMessage(string xml, string xslPath, string encoding)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            using (XmlReader xsl = XmlReader.Create(File.OpenRead(xslPath), new XmlReaderSettings { CloseInput = true }))
            {
                transform.Load(xsl);
            }

            XmlWriterSettings settings = transform.OutputSettings.Clone();
            settings.Encoding = Encoding.GetEncoding(encoding);
            using (MemoryStream output = new MemoryStream())
            {
                using (XmlReader input = XmlReader.Create(new StringReader(xml)))
                using (XmlWriter writer = XmlWriter.Create(output, settings))
                {
                    transform.Transform(input, writer);
                }
                return settings.Encoding.GetString(output.ToArray()).TrimStart('\uFEFF');
            }
        }

        private static XmlDocument load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }
    }
}
