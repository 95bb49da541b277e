/*
 * Loads the XML configuration in one forward pass and groups it by section. Each Gateway,
 * Commander and Sim element becomes a Hashtable mapping its child element names to their text,
 * appended to the matching list; a Settings element becomes the global table, a later one
 * replacing an earlier one. GetNodeConf shares the reader with ReadConfiguration and consumes a
 * section's children, so the outer loop resumes after the section and never matches names nested
 * inside it.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Configuration;

using LoggingLib.Mysql;
using LoggingLib;
using DatabaseLib;

using SmsServer.Configuration.Exceptions;

namespace SmsServer.Configuration
{
    public class XmlConfigurationReader
    {
        /// <summary>
        /// The lists are created once in the constructor, so a second ReadConfiguration call
        /// appends to what the first one read.
        /// </summary>
        private List<Hashtable> m_gatewayConfigs;
        private List<Hashtable> m_commanderConfig;
        private List<Hashtable> m_simConfig;
        /// <summary>
        /// Stays null until ReadConfiguration runs, and afterwards if the file has no Settings
        /// element.
        /// </summary>
        private Hashtable m_globalSettings;

        private String m_xmlFilePath;

        public Hashtable GlobalSettings
        {
            get { return m_globalSettings; }
        }

        public List<Hashtable> SimConfig
        {
            get { return m_simConfig; }
        }

        public List<Hashtable> GatewayConfigs
        {
            get { return m_gatewayConfigs; }
        }

        public List<Hashtable> CommanderConfig
        {
            get { return m_commanderConfig; }
        }

        public String XmlFilePath
        {
            get { return m_xmlFilePath; }
        }

        public XmlConfigurationReader(String xmlFilePath)
        {
            m_xmlFilePath = xmlFilePath;
            m_gatewayConfigs = new List<Hashtable>();
            m_commanderConfig = new List<Hashtable>();
            m_simConfig = new List<Hashtable>();
        }

        public void ReadConfiguration()
        {
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(m_xmlFilePath);
                // With no resolver the reader does not fetch external resources, such as a DTD,
                // that the file refers to.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Gateway")
                        {
                            m_gatewayConfigs.Add(GetNodeConf(ref reader));
                        }
                        else if (reader.Name == "Commander")
                        {
                            m_commanderConfig.Add(GetNodeConf(ref reader));
                        }
                        else if (reader.Name == "Sim")
                        {
                            m_simConfig.Add(GetNodeConf(ref reader));
                        }
                        else if (reader.Name == "Settings")
                        {
                            m_globalSettings = GetNodeConf(ref reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is wrapped here, including a duplicate child name rejected by
                // Hashtable.Add; sections read before the failure stay in the lists.
                throw new CannotReadConfigFileException("Impossibile leggere il file di configurazione " + m_xmlFilePath, ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Reads from a section's start tag up to the next node with the section's name, normally
        /// its end tag, or to the end of the file. Example:
        /// &lt;Sim&gt;&lt;ID&gt;1&lt;/ID&gt;&lt;Number&gt;5&lt;/Number&gt;&lt;/Sim&gt; yields {ID:
        /// "1", Number: "5"}.
        /// </summary>
        private Hashtable GetNodeConf(ref XmlTextReader xml)
        {
            Hashtable options = new Hashtable();

            String nomeNodo = xml.Name;
            // An empty element such as <Gateway/> has no children and no end tag.
            if (xml.IsEmptyElement)
                return options;

            // The loop's first Read moves past the start tag.
            while (xml.Read() && xml.Name != nomeNodo)
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        options.Add(xml.Name, xml.ReadString());
                        break;

                    default:
                        break;
                }
            }
            return options;
        }
    }
}
