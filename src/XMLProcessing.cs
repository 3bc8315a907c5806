using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml;
using System.Security.Principal;
using System.Timers;
using System.Xml.Xsl;
using Microsoft.Win32;
using System.Management;


namespace AlsaBex
{
    /// <summary>
    /// Static XPath helpers over the release catalogue documents. Callers own the XmlDocument
    /// instances; nothing here is cached between calls.
    /// </summary>
    class XMLProcessing
    {
        /// <summary>
        /// This method checks if repository tag exist in mmmaster.xml
        /// </summary>
        /// <param name="xmlDoc">xml doc</param>
        /// <param name="filePath">path to be checked in repository tag</param>
        /// <returns></returns>
        public static bool CheckExistingRepositoryTag(XmlDocument xmlDoc, string filePath)
        {
            // A document with no repository elements gives a count of zero, the loop is skipped,
            // and the method returns false.
            int intRepositoryTagCount = xmlDoc.SelectNodes("//repository").Count;

            //If repository tag exist, check if repository tag for particular family/generation exist
            if (intRepositoryTagCount > 0)
            {
                for (int index = 0; index < intRepositoryTagCount; index++)
                {
                    // The match is an exact, case-sensitive string comparison on the url
                    // attribute. A repository element without a url attribute throws
                    // NullReferenceException here.
                    string strRepositoryPath = xmlDoc.SelectNodes("//repository")[index].Attributes["url"].Value;
                    if (strRepositoryPath == filePath)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the family attribute of every release under the repository whose url equals
        /// RepositoryName. Duplicates are kept in document order, and an empty list is returned if
        /// nothing matches.
        /// </summary>
        public static List<string> GetFamilyNames(XmlDocument xmLDocument, string RepositoryName)
        {
            List<string> lstFamilyNames = new List<string>();
            // RepositoryName is placed inside single quotes, so a value that contains an
            // apostrophe breaks the expression.
            XmlNodeList releaseNodeNamesList = xmLDocument.SelectNodes("//repository[@url='" + RepositoryName + "']//release");

            foreach (XmlNode strReleaseNode in releaseNodeNamesList)
            {
                lstFamilyNames.Add(strReleaseNode.Attributes["family"].Value);
            }
            return lstFamilyNames;
        }

        /// <summary>
        /// This method get the package names from repository tag in master.xml
        /// </summary>
        /// <param name="xmlDoc">XmlDocument</param>
        /// <param name="FamilyNames">List of attrubetes of release tag</param>
        /// <param name="RepositoryName">repository name</param>
        /// <returns></returns>
        public static List<XmlNode> GetPackageNames(XmlDocument xmlDoc, List<string> FamilyNames, string RepositoryName)
        {
            List<XmlNode> lstNodes = new List<XmlNode>();
            XmlNodeList packageNodesList;
            // Nodes are collected family by family, in the order of FamilyNames. A family listed
            // twice in FamilyNames adds its server nodes twice.
            foreach (string packageNodeName in FamilyNames)
            {
                //Get the xml nodes for repository tag whose release tag matches with FamilyName
                packageNodesList = xmlDoc.SelectNodes("//repository[@url='" + RepositoryName + "']//release[@family='" + packageNodeName + "']//package//server");

                //Iterate over xmlnodelist packageNodesList which will contains name of all the packages within repository
                foreach (XmlNode package in packageNodesList)
                {
                    lstNodes.Add(package);
                }
            }
            return lstNodes;
        }

        /// <summary>
        /// This method downloads the xml 
        /// </summary>
        /// <param name="url">Complete url of xml file including its name</param>
        /// <returns>instance of XmlTextReader</returns>
        public static XmlTextReader GetXMLData(string url, string strUserName, string strPassword)
        {
            // Downloads the whole document into memory first, so the returned reader does not
            // depend on the WebClient, which is disposed on return.
            using (WebClient webClient = new WebClient())
            {
                webClient.Credentials = new NetworkCredential(strUserName, strPassword);
                XmlTextReader xmlReader = null;
                MemoryStream memStream = null;
                try
                {
                    memStream = new MemoryStream(webClient.DownloadData(url));
                    xmlReader = new XmlTextReader(memStream);
                    // With a null resolver the reader does not fetch external DTDs or entities
                    // that the downloaded text refers to.
                    xmlReader.XmlResolver = null;
                    // Ownership of the stream passes to the reader here. The caller closes the
                    // reader, and that also releases the stream.
                    memStream = null;
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("An error occured while reading the xml. Application will exit now");
                    string Message = string.Format("Unable to start the DrataTia {0} installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local Examplesoft Channel Partner.", "Trial");

                    MessageBox.Show(Message, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    // Environment.Exit ends the process at once, so the Shutdown call below it and
                    // the null return are never reached on failure.
                    Environment.Exit(0);
                    System.Windows.Application.Current.Shutdown();
                }
                return xmlReader;
            }
        }

        /// <summary>
        /// This method changes the 'DownloadStatus' of package.
        /// </summary>
        /// <param name="mainXmlDoc">Main XML</param>
        /// <param name="localRepositoryPath">Local Repository path</param>
        /// <param name="productName">Product Name</param>
        /// <param name="status">Can be Incomplete or Completed</param>
        private static void AddDownloadStatusToPackage(XmlDocument mainXmlDoc, string localRepositoryPath, string productName, string status)
        {
            try
            {
                // If no DownloadStatus node matches, packageXmlNode is null and the assignment
                // throws. The catch then shows that error to the user and does not rethrow it.
                XmlNode packageXmlNode = mainXmlDoc.SelectSingleNode("//repository[@url='" + localRepositoryPath + "']//PRODUCT[@name='" + productName + "']//DownloadStatus");

                //Update the value denoting the download status
                packageXmlNode.InnerText = status;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// This method creates / Updates Local Machine Info Node in the main Xml.
        /// </summary>
        /// <param name="mainXmlDoc"></param>
        /// <param name="productName"></param>
        /// <param name="displayName"></param>
        /// <param name="displayVersion"></param>
        private static void CreateOrUpdateLocalMachineInfoNodeInXml(XmlDocument mainXmlDoc, string productName, string displayName, string displayVersion)
        {
            // The first LocalMachineInfo anywhere in the document is reused. A new one is appended
            // under the root element only when none exists.
            XmlNode localMachineInfoNode = mainXmlDoc.SelectSingleNode("//LocalMachineInfo");

            //If tag does not exist create one
            if (localMachineInfoNode == null)
            {
                localMachineInfoNode = mainXmlDoc.CreateNode(XmlNodeType.Element, "LocalMachineInfo", null);
                mainXmlDoc.DocumentElement.AppendChild(localMachineInfoNode);
            }

            //Create or update the product name
            XmlNode productNode = localMachineInfoNode.SelectSingleNode("./Product[@name='" + productName + "']");

            if (productNode == null)
            {
                productNode = mainXmlDoc.CreateNode(XmlNodeType.Element, "Product", null);
                localMachineInfoNode.AppendChild(productNode);
            }

            // Each attribute is created only when it is missing. DisplayName and DisplayVersion
            // are then set, so an existing Product takes the new values.
            XmlAttribute productNameAttribute = productNode.Attributes["name"];
            if (productNameAttribute == null)
            {
                productNameAttribute = mainXmlDoc.CreateAttribute("name");
                productNameAttribute.Value = productName;
                productNode.Attributes.Append(productNameAttribute);
            }

            XmlAttribute displayNameAttribute = productNode.Attributes["DisplayName"];
            if (displayNameAttribute == null)
            {
                displayNameAttribute = mainXmlDoc.CreateAttribute("DisplayName");
                productNode.Attributes.Append(displayNameAttribute);
            }
            displayNameAttribute.Value = displayName;

            XmlAttribute displayVersionAttribute = productNode.Attributes["DisplayVersion"];
            if (displayVersionAttribute == null)
            {
                displayVersionAttribute = mainXmlDoc.CreateAttribute("DisplayVersion");
                productNode.Attributes.Append(displayVersionAttribute);
            }
            displayVersionAttribute.Value = displayVersion;
        }

        /// <summary>
        /// This method gets the Xml node from the xml document for the xpath specified
        /// </summary>
        /// <param name="documentToSearch">The xml document to search in</param>
        /// <param name="xPath">The xPath to search in the document</param>
        /// <returns>Returns the xml node matching with the XPath else returns null</returns>
        public static XmlNode GetXmlNodeFromXPath(XmlDocument documentToSearch, string xPath)
        {
            try
            {
                // An invalid XPath shows a message box and returns null. A valid XPath with no
                // match also returns null, so callers cannot tell the two cases apart.
                return documentToSearch.SelectSingleNode(xPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// This method gets the Xml node from the xml document for the xpath specified
        /// </summary>
        /// <param name="documentToSearch">The xml document to search in</param>
        /// <param name="xPath">The xPath to search in the document</param>
        /// <returns>Returns the xml node list matching with the XPath else returns null</returns>
        public static XmlNodeList GetXmlNodeListFromXPath(XmlDocument documentToSearch, string xPath)
        {
            try
            {
                // A valid XPath with no match returns an empty list, not null. Null means the
                // expression failed.
                return documentToSearch.SelectNodes(xPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// This method compares the main xml to the temp xml and if there are any changes between them, it updates the main xml.
        /// </summary>
        /// <param name="mainXmlDoc">The main xml document</param>
        /// <param name="tempXmlDoc">The temporary xml document, which is to be compared to the main xml document</param>
        /// <returns></returns>
        public static bool CompareAndUpdateXmlFiles(XmlDocument mainXmlDoc, XmlDocument tempXmlDoc, XmlDocument diffXmlDoc)
        {
            bool bReturn = false;
            string strXPathRepositoryRoot;

            strXPathRepositoryRoot = "//repository";
            XmlNode tempRepoNode;
            string strRepositoryURL;
            string strRepositoryLocalId;
            string strRepositoryType;

            // Only the first repository in tempXmlDoc is compared. Its url, localid and type
            // attributes must be present or this throws.
            tempRepoNode = tempXmlDoc.SelectSingleNode(strXPathRepositoryRoot);
            strRepositoryURL = tempRepoNode.Attributes["url"].Value;
            strRepositoryLocalId = tempRepoNode.Attributes["localid"].Value;
            strRepositoryType = tempRepoNode.Attributes["type"].Value;

            
            // The import is shallow: it copies the repository element and its attributes but no
            // children. The MEDIA elements are appended to it one by one below.
            XmlNode mainNode = diffXmlDoc.ImportNode(tempXmlDoc.SelectSingleNode(strXPathRepositoryRoot), false);

            // diffXmlDoc must already contain a root element.
            diffXmlDoc.SelectSingleNode("//root").AppendChild(mainNode);

            string strTempXPath2 = "//repository[@url='" + strRepositoryURL + "']/MEDIA";
            XmlNodeList tempXmlNodeList = tempXmlDoc.SelectNodes(strTempXPath2);

            //adding MEDIA from temp to main xml
            foreach (XmlNode tempMediaNode in tempXmlNodeList)
            {
                bool anyChangeInNode = false;
               
                string strTempMediaNodeMediaId = tempMediaNode.Attributes["id"].Value;
                string strTempMediaNodeProduct = tempMediaNode.SelectSingleNode("descendant::PRODUCT").InnerText;
                string strTempMediaNodeMediaType = tempMediaNode.Attributes["TYPE"].Value;
                string strTempMediaNodeReleaseVersion = tempMediaNode.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string strtempMediaNodeReleaseDate = tempMediaNode.SelectSingleNode("descendant::RELEASE_DATE").InnerText;


                // A media matches on id, TYPE, PRODUCT text and RELEASE_VERSION. RELEASE_DATE is
                // read but not used, so a date-only change does not count as a change.
                string strTempMediaNodeXPath = "//repository[@url='" + strRepositoryURL + "']/MEDIA[@id='" + strTempMediaNodeMediaId + "'][@TYPE='" + strTempMediaNodeMediaType + "'][PRODUCT='" + strTempMediaNodeProduct + "' and RELEASE_VERSION='" + strTempMediaNodeReleaseVersion + "']";

                XmlNode mediaNode = mainXmlDoc.SelectSingleNode(strTempMediaNodeXPath);

                if (mediaNode == null)
                {
                    //Add new Mediaelement
                    XmlNode newMedianode = diffXmlDoc.ImportNode(tempMediaNode, true);
                    // This looks up the first repository in diffXmlDoc, which is the one appended
                    // above, so diffXmlDoc should hold no other repository.
                    diffXmlDoc.SelectSingleNode(strXPathRepositoryRoot).AppendChild(newMedianode);
                    bReturn = true;
                    continue;
                }

                //xmlnodelist for  file of old media
                XmlNodeList tempFileNodeList = tempMediaNode.SelectNodes("descendant::file");

                XmlNodeList mediaFileList = mediaNode.SelectNodes("descendant::file");

                // A different file count counts as a change without comparing names. With equal
                // counts, each temp file must match on checksum and name. For example, 3 files
                // against 3 files where one checksum differs counts as changed.
                if (tempFileNodeList.Count == mediaFileList.Count)
                {

                    foreach (XmlNode tempFileNode in tempFileNodeList)
                    {
                        string strTempFileName = tempFileNode.InnerText;

                        string strFileCheckSum = tempFileNode.Attributes["checksum"].Value;

                        string strTempFileNodeXPath = @"descendant::file[@checksum='" + strFileCheckSum + "'][text()='" + strTempFileName + "']";

                        XmlNode fileNode = mediaNode.SelectSingleNode(strTempFileNodeXPath);
                        if (fileNode == null)
                        {
                            bReturn = true;
                            anyChangeInNode = true;                   
                            break;
                        }

                    }

                }
                else
                {
                    anyChangeInNode = true;
                    bReturn = true;
                    
                }

                if (anyChangeInNode)
                {
                    XmlNode newMedianode = diffXmlDoc.ImportNode(tempMediaNode, true);
                    diffXmlDoc.SelectSingleNode(strXPathRepositoryRoot).AppendChild(newMedianode);
                    
                }
                else
                {
                    // Unchanged media take the main copy, which keeps any local state such as
                    // download status stored on it.
                    XmlNode oldMedianode = diffXmlDoc.ImportNode(mediaNode, true);
                    diffXmlDoc.SelectSingleNode(strXPathRepositoryRoot).AppendChild(oldMedianode);
                }
            }
           
           
            // This is the second pass. Every main media that has no match in temp is added as
            // withdrawn.
            XmlNodeList mediaNodeList = mainXmlDoc.SelectNodes(strTempXPath2);

            //Adding changes for obsoleted products
            foreach (XmlNode mediaNode in mediaNodeList)
            {
              
                string product = mediaNode.SelectSingleNode("descendant::PRODUCT").InnerText;
                string id = mediaNode.Attributes["id"].Value;
                string type = mediaNode.Attributes["TYPE"].Value;
                string version = mediaNode.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string date = mediaNode.SelectSingleNode("descendant::RELEASE_DATE").InnerText;
                string strTempMediaNodeXPath = "//repository[@url='" + strRepositoryURL + "']/MEDIA[@id='" + id + "'][@TYPE='" + type + "'][PRODUCT='" + product + "' and RELEASE_VERSION='" + version + "']";
                              
                XmlNode mediaNodeTemp = tempXmlDoc.SelectSingleNode(strTempMediaNodeXPath);

                if (mediaNodeTemp == null)
                {
                    //Product no longer available in updated xml
                    //This proudct is not allowed to install anymore. 
                    
                    XmlNode newMedianode = diffXmlDoc.ImportNode(mediaNode, true);

                    // This throws if the media has no MEDIASTATUS descendant.
                    XmlNode mediaEoLStatus = newMedianode.SelectSingleNode("descendant::MEDIASTATUS");
                    mediaEoLStatus.InnerText = "EOL";
                    
                    diffXmlDoc.SelectSingleNode(strXPathRepositoryRoot).AppendChild(newMedianode);
                  
                    bReturn = true;

                
                }


            }
            return bReturn;
        }

        /// <summary>
        /// This method returns the version of product
        /// <param name="strProductGuid">Guid for which version needs to be determined</param>
        /// </summary>
        public static string GetUpdateVersionOnServer(XmlDocument relXmlDocAtSever, string strProductGuid)
        {
            string strProductVersion = string.Empty;
            // Returns an empty string when no HOTFIX media has this GUID. If several match, the
            // first in document order wins.
            string strXPath = "//MEDIA[@TYPE='HOTFIX'][GUID='" + strProductGuid + "']/RELEASE_VERSION";
            XmlNode xmlVersionNode = relXmlDocAtSever.SelectSingleNode(strXPath);
            if (xmlVersionNode != null)
            {
                strProductVersion = xmlVersionNode.InnerText;
            }
            return strProductVersion;
        }

        /// <summary>
        /// This method returns product name from GUID and version from the release xml
        /// </summary>
        /// <param name="xmlDoc">Complete Release XML</param>
        /// <param name="guid">Product guid to be checked</param>
        /// <param name="productName">return product name string</param>
        /// <param name="version">Version of product guid in release xml</param>
        public static void GetProductNameAandVersionFromGuid(XmlDocument xmlDoc, string guid, ref string productName, ref string version)
        {
            // If no BASE media matches, productName and version are left as the caller passed
            // them.
            string strXPath = "//MEDIA[@TYPE='BASE'][GUID='" + guid + "']";
            XmlNode xmlNodeForguid = xmlDoc.SelectSingleNode(strXPath);
            if (xmlNodeForguid != null)
            {
                productName = xmlNodeForguid.SelectSingleNode("descendant::PRODUCT").InnerText;
                version = xmlNodeForguid.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
            }
        }

        /// <summary>
        /// This method returns the product name from the given GUID
        /// </summary>
        /// <param name="xmlDoc">XML</param>
        /// <param name="guid">GUID for which product needs to be determined</param>
        /// <returns>Product Name if found else an empty string</returns>
        public static string GetProductNameFromGuid(XmlDocument xmlDoc, string guid)
        {
            string strProductName = string.Empty;
            string strXPath = "//MEDIA[@TYPE='BASE'][GUID='" + guid + "']";
            XmlNode xmlNodeForguid = xmlDoc.SelectSingleNode(strXPath);
            if (xmlNodeForguid != null)
            {
                strProductName = xmlNodeForguid.SelectSingleNode("descendant::PRODUCT").InnerText;
            }
            return strProductName;
        }

        /// <summary>
        /// This function returns true if details file is availible
        /// Returns false if details file is not available
        /// </summary>
        /// <param name="mediaNode">media element from xml</param>
        public static bool IsDetailsFileAvailable(XmlNode mediaNode)
        {
            bool isReleaseNoteAvailable = false;
            XmlNode releaseNotefile = mediaNode.SelectSingleNode("descendant::DETAILSFILE");
            if (releaseNotefile != null)
            {
                string strReleaseNoteFileName = releaseNotefile.InnerText;
                XmlNodeList fileNodes = mediaNode.SelectNodes("descendant::file");
                if (!string.IsNullOrEmpty(strReleaseNoteFileName))
                {
                    foreach (XmlNode fileNode in fileNodes)
                    {
                        if (fileNode.InnerText.Equals(strReleaseNoteFileName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            isReleaseNoteAvailable = true;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (XmlNode fileNode in fileNodes)
                    {
                        if (fileNode.InnerText.Equals("Release_Notes.pdf", StringComparison.InvariantCultureIgnoreCase)
                            )
                        {
                            isReleaseNoteAvailable = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                XmlNodeList fileNodes = mediaNode.SelectNodes("descendant::file");
                foreach (XmlNode fileNode in fileNodes)
                {
                    if (fileNode.InnerText.Equals("Release_Notes.pdf", StringComparison.InvariantCultureIgnoreCase)
                        )
                    {
                        isReleaseNoteAvailable = true;
                        break;
                    }
                }
            }
            return isReleaseNoteAvailable;
        }

    }
}
