/*
 * Static helpers that load embedded images and text from the assembly's manifest resources, delete
 * files and folders, read a product's uninstall registry entries, and probe the machine for admin
 * rights, write access, network state and virtualization. Five native entry points supply host
 * name, domain, hardware and IP addresses and a JSON string; their wrappers log any exception and
 * return an empty string or null instead of throwing. Image loading writes its results into shared
 * fields of DrataTiaLiteGlobalVariables, and GetTextBetweenQuotes reads strAutomationParameters
 * from there. UpdateStatusToPortal posts an install status as JSON to one of three endpoints
 * picked by two global flags, with basic credentials taken from the same globals.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Reflection;
using System.Windows.Media.Imaging;
using Win32 = Microsoft.Win32;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Web.Script.Serialization;


namespace AlsaBex
{
    /// <summary>
    /// Has only static members and keeps no state of its own; every shared value it reads or writes
    /// lives in DrataTiaLiteGlobalVariables.
    /// </summary>
    class DrataTiaLiteUtil
    {
        /// <summary>
        /// Fills a caller-allocated buffer; the wrapper passes 255 for a builder of capacity 256,
        /// so the length given stays below the capacity, and the int result is ignored.
        /// </summary>
        [DllImport("mfp.dll")]
        public static extern int getHostName(StringBuilder output, int outputlength);

        [DllImport("mfp.dll")]
        public static extern int getDomainName(StringBuilder output, int outputlength);

        /// <summary>
        /// Returns through addresses a native array of numAdd pointers, each to an ANSI string; the
        /// wrappers read it with Marshal.Copy and PtrToStringAnsi.
        /// </summary>
        [DllImport("mfp.dll")]
        public static extern int getHWAddresses(ref IntPtr addresses, ref int numAdd);

        [DllImport("mfp.dll")]
        public static extern int getIPAddresses(ref IntPtr addresses, ref int numAdd);

        /// <summary>
        /// Writes up to nLen characters for the given bundle name into buffer; the wrapper passes
        /// 1024 into a builder of capacity 1025.
        /// </summary>
        [DllImport("mfp.dll")]
        public static extern int getMfpJson(string bundleName, StringBuilder buffer, int nLen);

        /// <summary>
        /// Rebuilds the shared image list from every manifest resource whose name contains "bbrd",
        /// in the order GetManifestResourceNames returns them, and resets the current index to 0.
        /// </summary>
        public static void InitializeProductGraphicsImage()
        {
            DrataTiaLiteGlobalVariables.resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            DrataTiaLiteGlobalVariables.ProductGraphicsIndex = 0;

            // Clearing the old list empties it for any code still holding that reference, since a
            // new list replaces it just after.
            if (DrataTiaLiteGlobalVariables.productGraphics != null)
            {
                DrataTiaLiteGlobalVariables.productGraphics.Clear();
            }

            DrataTiaLiteGlobalVariables.productGraphics = new List<BitmapSource>();

            foreach (string strFileName in DrataTiaLiteGlobalVariables.resources)
            {
                // Contains is an ordinal, case-sensitive match anywhere in the full resource name,
                // including its namespace prefix.
                if (strFileName.Contains("bbrd"))
                {
                    DrataTiaLiteGlobalVariables.productGraphics.Add(GetSourceForOnRender(strFileName));
                }
            }
            // This is a count, not a last index: with three matching resources it is 3 while valid
            // indexes run 0 to 2.
            DrataTiaLiteGlobalVariables.ProductGraphicsIndexMax = DrataTiaLiteGlobalVariables.productGraphics.Count;
        }

        /// <summary>
        /// Decodes one embedded resource into a bitmap; a name with no matching resource yields a
        /// null stream and leaves the bitmap without a source, so EndInit fails.
        /// </summary>
        public static BitmapSource GetSourceForOnRender(string imageResourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            BitmapImage bitmapImage = new BitmapImage();

            using (Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(imageResourceName))
            {
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = myStream;
                // OnLoad makes EndInit decode the whole stream at once, so the bitmap stays usable
                // after the using block disposes the resource stream; without it the image would
                // read from a closed stream later.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }

        /// <summary>
        /// Reads a whole embedded resource as text; StreamReader honors a byte order mark and
        /// otherwise decodes UTF-8. An unknown name gives a null stream, and the StreamReader
        /// constructor throws ArgumentNullException.
        /// </summary>
        public static string GetTextFileContent(string FileName)
        {
            string fileContent;
            using (Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FileName))
            {
                using (StreamReader reader = new StreamReader(myStream))
                {
                    fileContent = reader.ReadToEnd();
                }
            }

            return (fileContent);
        }

        /// <summary>
        /// Pointer size 8 means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a 32-bit
        /// process under WOW64; both cases read ProgramFiles(x86), while 32-bit Windows has only
        /// ProgramFiles.
        /// </summary>
        public static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Clears attributes on the folder and on every file beneath it first, because
        /// Directory.Delete fails on read-only files. With bRec false only an empty folder can be
        /// deleted. A missing folder raises DirectoryNotFoundException, an IOException, so it is
        /// logged; UnauthorizedAccessException is not an IOException and reaches the caller.
        /// </summary>
        public static void DeleteDirectory(string DirPath, bool bRec)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(DirPath);
                directoryInfo.Attributes = FileAttributes.Normal;

                foreach (FileInfo info in directoryInfo.GetFiles("*", SearchOption.AllDirectories))
                {
                    info.Attributes = FileAttributes.Normal;
                }

                Directory.Delete(DirPath, bRec);
            }
            catch (IOException)
            {
                Logger.WriteToLog("unable to delete Dir " + DirPath + " ");
            }
        }

        /// <summary>
        /// Clearing read-only first lets File.Delete succeed. A missing file makes SetAttributes
        /// throw FileNotFoundException, which is an IOException and is only logged; access denial
        /// is not caught.
        /// </summary>
        public static void DeleteFile(string FilePath)
        {
            try
            {
                System.IO.File.SetAttributes(FilePath, FileAttributes.Normal);
                System.IO.File.Delete(FilePath);
            }
            catch (IOException)
            {
                Logger.WriteToLog("unable to delete file " + FilePath + " ");
            }
        }

        /// <summary>
        /// Reads DisplayVersion under the Uninstall key named by guid, first for the current user
        /// and then for the machine, each in the native view and then the Wow6432Node view. The
        /// fallback runs when the value is absent or empty, and a hive counts as installed when its
        /// final value is non-null. Example: a version only under HKLM Wow6432Node gives false for
        /// the user, true for the machine, and returns true. A non-string value makes the cast
        /// throw.
        /// </summary>
        public static bool CheckIfProductIsInstalled(string guid)
        {
            string displayVersion = null;
            displayVersion = (string)Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayVersion", null);

            if (string.IsNullOrEmpty(displayVersion))
            {
                displayVersion = (string)Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayVersion", null);
            }

            bool IsinstalledForCU = displayVersion != null;

            displayVersion = (string)Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayVersion", null);

            if (string.IsNullOrEmpty(displayVersion))
            {
                displayVersion = (string)Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayVersion", null);                
            }

            bool IsinstalledForAllUser = displayVersion != null;

            return (IsinstalledForCU || IsinstalledForAllUser);
        }

        /// <summary>
        /// Same lookup as CheckIfProductIsInstalled, and bAllUser reports the machine-wide result
        /// alone; an entry only under HKEY_CURRENT_USER returns true with bAllUser false.
        /// </summary>
        public static bool CheckIfProductIsInstalledOnAllUserLevel(string guid, ref bool bAllUser)
        {
            string displayVersion = null;
            displayVersion = (string)Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayVersion", null);

            if (string.IsNullOrEmpty(displayVersion))
            {
                displayVersion = (string)Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayVersion", null);
            }

            bool IsinstalledForCU = displayVersion != null;

            displayVersion = (string)Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayVersion", null);

            if (string.IsNullOrEmpty(displayVersion))
            {
                displayVersion = (string)Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayVersion", null);
            }

            bool IsinstalledForAllUser = displayVersion != null;

            bAllUser = IsinstalledForAllUser;

            return (IsinstalledForCU || IsinstalledForAllUser);
        }

        /// <summary>
        /// Unlike the install checks, this returns the first hit: any non-null current-user
        /// DisplayName, even an empty one from the Wow6432Node fallback, is returned without
        /// reading the machine keys. Null comes back when no key holds the value.
        /// </summary>
        public static string GetProductDisplayName(string guid)
        {
            string displayName = null;
            displayName = (string)Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayName", null);

            if (string.IsNullOrEmpty(displayName))
            {
                displayName = (string)Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayName", null);
            }

            if (null != displayName)
            {
                return displayName;
            }

            displayName = (string)Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayName", null);

            if (string.IsNullOrEmpty(displayName))
            {
                displayName = (string)Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "DisplayName", null);
            }

            return displayName;
        }

        /// <summary>
        /// Same first-hit order as GetProductDisplayName, applied to InstallLocation; a
        /// current-user entry hides any machine-wide one.
        /// </summary>
        public static string GetInstallationDirectory(string guid)
        {
            string installLocation = null;
            installLocation = (string)Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "InstallLocation", null);

            if (string.IsNullOrEmpty(installLocation))
            {
                installLocation = (string)Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "InstallLocation", null);
            }

            if (null != installLocation)
            {
                return installLocation;
            }


            installLocation = (string)Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "InstallLocation", null);

            if (string.IsNullOrEmpty(installLocation))
            {
                installLocation = (string)Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + guid, "InstallLocation", null);
            }

            return installLocation;
        }

        /// <summary>
        /// Behaves like GetTextFileContent: returns the whole resource as text, and an unknown name
        /// throws from the StreamReader constructor.
        /// </summary>
        public static string GetFileContent(string strFileName)
        {
            string fileContent = string.Empty;
            string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            using (Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strFileName))
            {
                using (StreamReader reader = new StreamReader(myStream))
                {
                    fileContent = reader.ReadToEnd();
                }
            }

            return fileContent;
        }

        /// <summary>
        /// Tests access by creating a randomly named file with a one-byte buffer and DeleteOnClose,
        /// so the file is removed when the using block ends. Any exception, such as a missing
        /// folder or a null path, gives false.
        /// </summary>
        public static bool CheckIfUserHasWritePermissions(string folderPath)
        {
            try
            {
                using (FileStream fs = System.IO.File.Create(Path.Combine(folderPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                { }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reports only whether some non-loopback, non-tunnel interface is up; no host is
        /// contacted, so a local network without internet access still returns true.
        /// </summary>
        public static bool IsInternetConnectionAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static string GetDirectoryFromFilePath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        /// <summary>
        /// BitConverter gives pairs like "9E-10-7D"; removing the dashes and lowercasing yields 32
        /// lowercase hex digits for the MD5 hash. A missing file throws from OpenRead, and nothing
        /// here catches it.
        /// </summary>
        public static string GetFileChecksum(string filePath)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = System.IO.File.OpenRead(filePath))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
        }

        /// <summary>
        /// Checks the Administrators role in the current token; with UAC, a non-elevated process of
        /// an admin account returns false.
        /// </summary>
        public static bool IsCurrentUserAdministrator()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static string GetHostNameFromFingerPrintUtility()
        {
            string hostName = string.Empty;

            try
            {
                StringBuilder sb = new StringBuilder(256);
                // The native return code is ignored, so an empty result means the call wrote
                // nothing or threw.
                getHostName(sb, 255);
                hostName = sb.ToString();
            }
            catch (Exception e)
            {
                Logger.WriteToLog("An exception occured when finding the host name");
                Logger.WriteToLog("Details of exception are : ");
                Logger.WriteToLog(e.Message);
            }
            return hostName;
        }

        public static string GetDomainNameFromFingerPrintUtility()
        {
            string domainName = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder(256);
                getDomainName(sb, 255);
                domainName = sb.ToString();
            }
            catch (Exception e)
            {
                Logger.WriteToLog("An exception occured when finding the domain name");
                Logger.WriteToLog("Details of exception are : ");
                Logger.WriteToLog(e.Message);
            }

            return domainName;
        }

        public static string[] GetPhysicalAddressesFromFingerPrintUtility()
        {
            string[] physicalAddresses = null;
            try
            {
                IntPtr addresses = IntPtr.Zero;
                int numAdd = 0;
                // Any exception from here on is logged and the method returns null.
                getHWAddresses(ref addresses, ref numAdd);
                IntPtr[] PtrArray = new IntPtr[numAdd];
                Marshal.Copy(addresses, PtrArray, 0, numAdd);
                physicalAddresses = new string[numAdd];
                for (int i = 0; i < numAdd; i++)
                {
                    string strMAC = Marshal.PtrToStringAnsi(PtrArray[i]);
                    // Dashes are removed from each address, e.g. "00-1A-2B-3C-4D-5E" becomes
                    // "001A2B3C4D5E".
                    physicalAddresses[i] = strMAC.Replace("-", string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("An exception occured when finding the physical addresses");
                Logger.WriteToLog("Details of exception are : ");
                Logger.WriteToLog(ex.Message);
            }
            return physicalAddresses;
        }

        public static string[] GetIPAddressesFromFingerPrintUtility()
        {
            string[] ipAddresses = null;
            try
            {
                IntPtr addresses = IntPtr.Zero;
                int numAdd = 0;
                getIPAddresses(ref addresses, ref numAdd);
                IntPtr[] PtrArray = new IntPtr[numAdd];
                Marshal.Copy(addresses, PtrArray, 0, numAdd);
                ipAddresses = new string[numAdd];

                for (int i = 0; i < numAdd; i++)
                {
                    // Unlike the hardware addresses, these strings are kept exactly as the native
                    // call wrote them.
                    ipAddresses[i] = Marshal.PtrToStringAnsi(PtrArray[i]);
                }
            }
            catch (Exception e)
            {
                Logger.WriteToLog("An exception occured when finding the ip addresses");
                Logger.WriteToLog("Details of exception are : ");
                Logger.WriteToLog(e.Message);
            }
            return ipAddresses;
        }

        public static string GetAuthenticationTokenFromFingerPrintUtility(string BundleName)
        {
            string authenticationToken = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder(1025);
                // The result is whatever JSON text the call wrote into the builder, or empty if it
                // threw.
                getMfpJson(BundleName, sb, 1024);
                authenticationToken = sb.ToString();
            }
            catch (Exception e)
            {
                Logger.WriteToLog("An exception occured when finding the host name");
                Logger.WriteToLog("Details of exception are : ");
                Logger.WriteToLog(e.Message);
            }
            return authenticationToken;
        }

        /// <summary>
        /// Ends at the next '/' rather than a quote: takes strAutomationParameters from just after
        /// nQuotesStart up to the next '/', or to the end if none follows. Example: with
        /// "/a/hello/b" and nQuotesStart 2, the next '/' is at 8, so Substring(3, 5) gives "hello".
        /// nQuotesStart must be below the string's length, or IndexOf throws.
        /// </summary>
        public static string GetTextBetweenQuotes(int nQuotesStart)
        {
            int nQuotesEnd = DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf('/', (nQuotesStart + 1));
            string strUserMsg;
            if (nQuotesEnd != -1)
            {
                strUserMsg = DrataTiaLiteGlobalVariables.strAutomationParameters.Substring(nQuotesStart + 1, (nQuotesEnd - nQuotesStart - 1));
            }
            else
            {
                strUserMsg = DrataTiaLiteGlobalVariables.strAutomationParameters.Substring(nQuotesStart + 1);
            }
            return strUserMsg;
        }


        /// <summary>
        /// Queries Win32_ComputerSystem through WMI and returns true on the first row whose
        /// manufacturer or model matches a known virtual platform string. A null Manufacturer or
        /// Model makes ToString throw, and nothing here catches it.
        /// </summary>
        public static bool IsVirtualMachine()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
            {
                using (ManagementObjectCollection items = searcher.Get())
                {
                    foreach (var item in items)
                    {
                        string manufacturer = item["Manufacturer"].ToString().ToLower();
                        // The manufacturer is lowercased before comparing, but the two exact Model
                        // comparisons are case-sensitive; the first test needs both the
                        // manufacturer and "VIRTUAL" in the upper-cased model.
                        if ((manufacturer == "microsoft corporation" && item["Model"].ToString().ToUpperInvariant().Contains("VIRTUAL"))
                            || manufacturer.Contains("vmware") || item["Model"].ToString() == "VirtualBox" || item["Model"].ToString() == "OpenStack Nova")
                        {
                            //Virtual machine detected
                            Logger.WriteToLog("Virtual Machine detected through Vmware or virtual box.");
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static void UpdateStatusToPortal(string bundleName, int errorCode, string StatusMsg)
        {
            System.Net.HttpWebRequest httpWebRequest = null;
            System.Net.HttpWebRequest httpCheckServerAlive = null;

            // bUseDevServer wins over bUseRegressionServer, and the production endpoint is used
            // when neither is set; both requests go to the same URL.
            if (DrataTiaLiteGlobalVariables.bUseDevServer == true)
            {
                httpCheckServerAlive = (HttpWebRequest)WebRequest.Create("https://dev.trial-portal.example/dratatia/tpf_ws/ins");
                httpWebRequest = (HttpWebRequest)WebRequest.Create("https://dev.trial-portal.example/dratatia/tpf_ws/ins");
            }
            else if (DrataTiaLiteGlobalVariables.bUseRegressionServer == true)
            {
                httpCheckServerAlive = (HttpWebRequest)WebRequest.Create("https://regr.trial-portal.example/dratatia/tpf_ws/ins");
                httpWebRequest = (HttpWebRequest)WebRequest.Create("https://regr.trial-portal.example/dratatia/tpf_ws/ins");
            }
            else
            {
                httpCheckServerAlive = (HttpWebRequest)WebRequest.Create("https://trial-portal.example/dratatia/tpf_ws/ins");
                httpWebRequest = (HttpWebRequest)WebRequest.Create("https://trial-portal.example/dratatia/tpf_ws/ins");
            }

            string strJsonData = string.Empty;
            try
            {

                // This first request is a plain GET used as a reachability check. GetResponse
                // throws WebException on connection failures and on error status codes, so such a
                // reply ends the method in the catch below before any status is posted.
                HttpWebResponse response = (System.Net.HttpWebResponse)httpCheckServerAlive.GetResponse();
                response.Close();

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

                // The JSON is built by concatenation, with the values escaped as JSON strings.
                // The error code is sent as a quoted string, e.g. 1603 becomes
                // "install_status_code":"1603".
                strJsonData = "{\"bundle_name\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(bundleName) +
                                "\", \"install_status_code\":\"" + errorCode +
                                "\", \"install_status_message\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(StatusMsg) +
                                "\"}";

                Logger.WriteToLog("MFP Data: " + strJsonData);
                // Content-Length must be the byte count of the UTF-8 body, not its character
                // count; non-ASCII text in the message has more bytes than characters.
                byte[] bytes = encoding.GetBytes(strJsonData);
                httpWebRequest.ContentLength = bytes.Length;

                string base64auth = string.Format("{0}:{1}", DrataTiaLiteGlobalVariables.Username, DrataTiaLiteGlobalVariables.password);
                // The credentials are encoded with Encoding.Default, the system ANSI code page, so
                // non-ASCII characters in them depend on the machine's locale.
                httpWebRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(base64auth));
                // Method, content type, length and headers must all be set before
                // GetRequestStream, because opening the stream sends the request headers.
                using (System.IO.Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }

                System.Net.WebResponse webResponse = httpWebRequest.GetResponse();
                string requestResult = string.Empty;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(webResponse.GetResponseStream()))
                {
                    requestResult = sr.ReadToEnd();
                }
                JavaScriptSerializer js = new JavaScriptSerializer();

                // The reply must deserialize into AuthenticationResponse; its code and message are
                // only logged.
                var resultNVC = (AuthenticationResponse)js.Deserialize(requestResult, typeof(AuthenticationResponse));


                // A non-numeric code throws FormatException and a null code throws
                // ArgumentNullException; neither is a WebException, so both reach the caller.
                int nErrorCode = int.Parse(resultNVC.code);
                Logger.WriteToLog("ErrorCode received from server is: " + nErrorCode);
                Logger.WriteToLog("Message received from server is: " + resultNVC.message);
            }
            catch (WebException we)
            {
                // Only WebException is handled, covering a failure of either the reachability
                // check or the POST and its response.
                Logger.WriteToLog("Exception occured while getting response from server" + we.Message);
            }
        }
    }
}
