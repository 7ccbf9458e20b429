/*
 * Creates or wraps a printer "Port" entry in an XML settings document and reads its label and
 * watched folder back out. The first constructor builds a complete Port subtree under
 * /Settings/Ports, holding a label, load-balancing flag, UID and a WriteFileOut action. The second
 * constructor wraps an existing Port element. Label and Watch query that element with XPaths
 * relative to it, and IsPrintToWatch tells which Port elements carry a WriteFileOut action.
 */
using System;
using System.Xml;
using System.IO;

namespace com.welnotia.ixmefen.OnsiteController
{
    #region PrinterToWatch
    public class PrinterToWatch
    {
        #region PrinterToWatch Constants
        public static String ELEM_PORT = "Port";
        public static String ELEM_ACTIONLIST = "ActionList";
        public static String ELEM_LABLE = "Label";
        public static String ELEM_LOADBALANCE = "EnableLoadBalancing";
        public static String ELEM_UID = "UID";
        public static String ELEM_ACTIONS = "Actions";
        public static String ELEM_FILEOUT = "WriteFileOut";
        public static String ELEM_PATH = "Path";
        public static String ELEM_APPEND = "Append";
        /// <summary>
        /// Appended to the watched folder to form the stored output path; Watch strips it off
        /// again.
        /// </summary>
        private static String FILE_NAME_FORMAT = "?DY?_?SN?.prn";
        private static String XPATH_LABEL = PrinterToWatch.ELEM_ACTIONLIST + "/" + PrinterToWatch.ELEM_LABLE + "/text()";
        private static String XPATH_FILEOUT = PrinterToWatch.ELEM_ACTIONLIST + "/" + PrinterToWatch.ELEM_ACTIONS + "/" + PrinterToWatch.ELEM_FILEOUT;
        private static String XPATH_PATH = PrinterToWatch.ELEM_ACTIONLIST + "/" + PrinterToWatch.ELEM_ACTIONS + "/" + PrinterToWatch.ELEM_FILEOUT + "/" + PrinterToWatch.ELEM_PATH + "/text()";
        #endregion
        /// <summary>
        /// The Port element that all property reads query; it stays attached to its owning
        /// document.
        /// </summary>
        private System.Xml.XmlElement m_elemPort;

        /// <summary>
        /// Requires a /Settings/Ports element in xmlDoc; if it is missing, the AppendChild below
        /// throws NullReferenceException.
        /// </summary>
        public PrinterToWatch(System.Xml.XmlDocument xmlDoc, String sWatch, String sName)
        {
            #region Create port element

            System.Xml.XmlElement elemPorts = (System.Xml.XmlElement)xmlDoc.SelectSingleNode("/Settings/Ports");
            m_elemPort = xmlDoc.CreateElement(PrinterToWatch.ELEM_PORT);
            elemPorts.AppendChild(m_elemPort);

            System.Xml.XmlElement elemActionList = xmlDoc.CreateElement(PrinterToWatch.ELEM_ACTIONLIST);
            m_elemPort.AppendChild(elemActionList);

            AppendTextElement(xmlDoc, elemActionList, PrinterToWatch.ELEM_LABLE, sName);
            AppendTextElement(xmlDoc, elemActionList, PrinterToWatch.ELEM_LOADBALANCE, "false");
            // Every call writes a fresh GUID, so constructing twice with the same arguments adds
            // two Ports with different UIDs.
            AppendTextElement(xmlDoc, elemActionList, PrinterToWatch.ELEM_UID, System.Guid.NewGuid().ToString());

            System.Xml.XmlElement elemActions = xmlDoc.CreateElement(PrinterToWatch.ELEM_ACTIONS);
            elemActionList.AppendChild(elemActions);
            
            System.Xml.XmlElement elemFileOut = xmlDoc.CreateElement(PrinterToWatch.ELEM_FILEOUT);
            elemActions.AppendChild(elemFileOut);
            
            // For example, sWatch "C:\spool" is stored as "C:\spool\?DY?_?SN?.prn".
            AppendTextElement(xmlDoc, elemFileOut, PrinterToWatch.ELEM_PATH, sWatch + "\\" + PrinterToWatch.FILE_NAME_FORMAT);
            AppendTextElement(xmlDoc, elemFileOut, PrinterToWatch.ELEM_APPEND, "true");
            
            #endregion
        }

        public PrinterToWatch(System.Xml.XmlElement elemPort)
        {
            m_elemPort = elemPort;
        }

        public string Label
        {
            get
            {
                // Throws NullReferenceException when the Port has no label text node.
                System.Xml.XmlText elemLabel = (System.Xml.XmlText)m_elemPort.SelectSingleNode(PrinterToWatch.XPATH_LABEL);
                return elemLabel.Value;
            }
        }
        public string Watch
        {
            get
            {
                System.Xml.XmlText elemPath = (System.Xml.XmlText)m_elemPort.SelectSingleNode(PrinterToWatch.XPATH_PATH);
                String sPath = elemPath.Value;
                // On Windows, "C:\spool\?DY?_?SN?.prn" gives "C:\spool". If no separator is found
                // (-1) or it is the first character (0), the full path is returned.
                int idx = sPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                if (idx > 0)
                {
                    sPath = sPath.Substring(0, idx);
                }
                return sPath;
            }
        }

        public override String ToString()
        {
            return this.Label + " - " + this.Watch;
        }

        /// <summary>
        /// Takes a Port element, because the XPath is relative to it.
        /// </summary>
        public static bool IsPrintToWatch(System.Xml.XmlElement elem)
        {
            System.Xml.XmlNode elemFileOut = elem.SelectSingleNode(PrinterToWatch.XPATH_FILEOUT);
            return (elemFileOut != null);
        }

        public static System.Xml.XmlElement AppendTextElement(System.Xml.XmlDocument xmlDoc, System.Xml.XmlElement elemParent, String sName, String sValue)
        {
            System.Xml.XmlElement elem = xmlDoc.CreateElement(sName);
            elemParent.AppendChild(elem);
            elem.AppendChild(xmlDoc.CreateTextNode(sValue));
            return elem;
        }
    }
    #endregion
}
