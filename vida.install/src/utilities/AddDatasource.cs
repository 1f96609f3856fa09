/*
 * Writes one data-source entry into an XML file whose root element is "datasources". The entry is
 * keyed by the JNDI name. If the file exists, any entry with the same name is replaced; if not, a
 * new document holding only this entry is created. The entry gives a SQL Server JDBC connection
 * URL, the driver class, the credentials and fixed pool settings.
 */
using System.Collections;
using alba.core;
using System.Xml;
using System.IO;
using Framework.Utilities.Logging;

namespace vida.install.utilities
{
    public class AddDatasource : ITask
    {
        public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
        {
            string filename = PropertyHelper.GetParameterValue( parameters, "msxml.fullpath" );
            string SqlServerInstanceName = PropertyHelper.GetParameterValue(parameters, "sql.instance.name");
            string UserId = PropertyHelper.GetParameterValue(parameters, "sql.userid");
            string Password = PropertyHelper.GetParameterValue(parameters, "sql.password");
            string Database = PropertyHelper.GetParameterValue(parameters, "database");
            string jndiname = PropertyHelper.GetParameterValue(parameters, "jndi.name");


            // The parameters are passed through unchanged, and CreateFile does all of the file
            // work.
            CreateFile(filename, SqlServerInstanceName, UserId, Password, Database, jndiname);
            
            
        }



        /// <summary>
        /// Builds a detached local-tx-datasource element whose children always come in the same
        /// order, and the caller appends it. User name and password are set through InnerText, so
        /// XML special characters in them are escaped. The other values are assigned as markup
        /// through InnerXml.
        /// </summary>
        private XmlNode AddDSEntry(XmlDocument xd, string SqlServerInstanceName, string UserId, string Password, string Database, string jndiname)
        {
            XmlNode TxEntry = xd.CreateNode(XmlNodeType.Element, "local-tx-datasource", "");
            XmlNode node = null;
            node = xd.CreateNode(XmlNodeType.Element, "jndi-name", "");
            node.InnerXml = "jdbc/" + jndiname;
            TxEntry.AppendChild(node);
            node = xd.CreateNode(XmlNodeType.Element, "connection-url", "");
            node.InnerXml = "jdbc:sqlserver://localhost\\" + SqlServerInstanceName +  ";DatabaseName=" + Database + ";SelectMethod=cursor";
            TxEntry.AppendChild(node);
            node = xd.CreateNode(XmlNodeType.Element, "driver-class", "");
            node.InnerXml = "com.microsoft.sqlserver.jdbc.SQLServerDriver";
            TxEntry.AppendChild(node);
            node = xd.CreateNode(XmlNodeType.Element, "user-name", "");
            node.InnerText = UserId;
            TxEntry.AppendChild(node);
            node = xd.CreateNode(XmlNodeType.Element, "password", "");
            node.InnerText = Password;
            TxEntry.AppendChild(node);
            node = xd.CreateNode(XmlNodeType.Element, "min-pool-size", "");
            node.InnerXml = "5";
            TxEntry.AppendChild(node);
            node = xd.CreateNode(XmlNodeType.Element, "idle-timeout-minutes", "");
            node.InnerXml = "0";
            TxEntry.AppendChild(node);
            node = xd.CreateNode(XmlNodeType.Element, "track-statements", "");
            node.InnerXml = "true";
            TxEntry.AppendChild(node);
            return TxEntry;
        }

        /// <summary>
        /// Creates the parent directory if needed, then updates an existing file in place or
        /// creates a new one.
        /// </summary>
        private void CreateFile(string filename, string SqlServerInstanceName, string UserId, string Password, string Database, string jndiname){
            string message = string.Empty;
            string path = Path.GetDirectoryName(filename);
            if (!Directory.Exists(path) ) {
                Directory.CreateDirectory(path);
            }

            if (File.Exists(filename)) {
                XmlDocument xd = new XmlDocument();
                xd.Load(filename);
                // The document's top-level element must be "datasources". Otherwise root is null
                // and the next line throws NullReferenceException.
                XmlNode root = xd.SelectSingleNode("datasources");
                // Matches on the full "jdbc/<name>" text. SelectSingleNode returns only the first
                // match, so a second entry with the same name would stay in the file.
                XmlNode node = root.SelectSingleNode("local-tx-datasource[jndi-name='jdbc/" + jndiname + "']");
                if (node != null){
                  message = "Updating local-tx-datasource for " + jndiname;
                  root.RemoveChild(node);
                }else{
                  message = "Adding local-tx-datasource for " + jndiname;
                }

                DefaultLogger.WriteInformation(message);
                // An updated entry is removed and then appended again, so it ends up as the last
                // child of datasources.
                root.AppendChild(AddDSEntry(xd, SqlServerInstanceName, UserId, Password, Database, jndiname));
                xd.Save(filename);
            }
            else {
                DefaultLogger.WriteInformation("Creates new " + filename);
                XmlDocument xd = new XmlDocument();
                XmlNode xmlhead = xd.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                xd.AppendChild(xmlhead);
                XmlNode node = xd.CreateNode(XmlNodeType.Element, "datasources", "");
                xd.AppendChild(node);
                node.AppendChild(AddDSEntry(xd, SqlServerInstanceName, UserId, Password, Database, jndiname));
                xd.Save(filename);
            }
        }
    }
}
