/*
 * Reads Data\sfm.xml once per instance into a name-to-text dictionary and answers getConfig
 * lookups from it. Children of every config element are merged into one flat set of keys. When the
 * file is missing, an error is logged and the dictionary stays empty, so every lookup logs and
 * returns null.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using SMKCOM;

namespace BraveRio.Net
{
    public class sfmConfig
    {
        private string logLoc = "BraveRio.Config";
        LOG log = new LOG();
        XmlDocument configXML = new XmlDocument();
        /// <summary>
        /// Resolved against the process's current directory, so the file found depends on where the
        /// process was started.
        /// </summary>
        string pathXML = Environment.CurrentDirectory + "\\Data\\sfm.xml";
        Dictionary<string, string> dict = new Dictionary<string, string>();

        public sfmConfig()
        {
            log.Info(logLoc, "Cargando archivo de configuración...");
            if (File.Exists(pathXML))
            {
                // Every element child of every config element becomes an entry; comment and text
                // nodes are skipped.
                configXML.Load(pathXML);
                // Matches config elements at any depth, nested ones included.
                XmlNodeList configNodeList = configXML.GetElementsByTagName("config");
                foreach (XmlNode n in configNodeList)
                {
                    foreach (XmlNode c in n.ChildNodes)
                    {
                        // A repeated name keeps the last value.
                        if (c.NodeType == XmlNodeType.Element)
                        {
                            dict[c.Name] = c.InnerText;
                        }
                    }
                }
            }
            else
            {
                log.Error(logLoc,"Error! Archivo de configuración no encontrado");
            }
        }

        public string getConfig(string var)
        {
            string value;
            // Keys use the default case-sensitive comparer, and a null var makes TryGetValue throw
            // ArgumentNullException.
            if (dict.TryGetValue(var, out value))
            {
                return value;
            }
            else
            {
                log.Error(logLoc, "Error!! " + var + " no encontrada!");
                // Callers get null rather than an exception, and both cache classes concatenate it
                // straight into their file paths.
                return null;
            }
        }
    }
}
