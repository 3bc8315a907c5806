/*
 * Drives the installer's download window. The constructor sets the texts, styles the cancel
 * button, starts a timer that rotates product images and subscribes to the shared
 * DownloadManager's completion and progress events. A caller then runs StartDownloading or
 * StartDownloadingEvalMedia. Both read an XML manifest, build one MediaInfo with every file URL,
 * checksum and summed size, and hand it to DownloadManager. Progress callbacks are marshalled to
 * the UI thread and turned into a percentage on the progress bar. When the media completes, the
 * window unsubscribes, opens the next dialog and closes. Cancelling, or any exception while a
 * download is being started, ends the whole process.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Navigation;
using System.Net;
using System.Xml;
using System.IO;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Web.Script.Serialization;
using MessageBox = System.Windows.MessageBox;

namespace AlsaBex
{
    /// <summary>
    /// Interaction logic for Downloading.xaml
    /// </summary>
    public delegate void DrataTiaMediaDownload();

    public partial class Downloading : Window
    {
        /// <summary>
        /// Rotates the product image; its interval in seconds comes from a global setting, and it
        /// is stopped when the installer is launched.
        /// </summary>
        DispatcherTimer productGraphicsTimer;
        /// <summary>
        /// Raised by OnDownloadCompleted when the media finishes; the constructor attaches
        /// LaunchInstallerForDrataTiaLite to it.
        /// </summary>
        event DrataTiaMediaDownload onDrataTiaMediaDownload;
        /// <summary>
        /// Product name joined with release version, set while a download is being started;
        /// progress updates for any other media name are ignored.
        /// </summary>
        private string mediaName;

        public Downloading()
        {
            InitializeComponent();

            // Change the text for each product
            Title = DrataTiaLiteGlobalVariables.StatusBarText;
            TitleText.Text = "This installation is an automated process and will take several minutes to complete.";
            ReleaseText.Text = "17.2 Release";
            WelcomeText.Text = DrataTiaLiteGlobalVariables.strWelcomeText;

            DownloadingCancelBtn.Focus();
            // The singleton keeps references to these handlers for as long as they stay attached,
            // so LaunchInstallerForDrataTiaLite detaches them before closing.
            DownloadManager.Instance.OnDownloadCompleted += OnDownloadCompleted;
            DownloadManager.Instance.OnProgressUpdate += UpdateDownloadProgress;
            this.onDrataTiaMediaDownload += LaunchInstallerForDrataTiaLite;

            // Fills the shared image array before the first image is read below.
            DrataTiaLiteUtil.InitializeProductGraphicsImage();
            productGraphicsTimer = new DispatcherTimer();
            productGraphicsTimer.Tick += new EventHandler(ChangeProductGraphics);
            // TimeSpan(hours, minutes, seconds): the global value is a number of seconds.
            productGraphicsTimer.Interval = new TimeSpan(0, 0, DrataTiaLiteGlobalVariables.ProductGraphicsTimer);
            productGraphicsTimer.Start();
            // Shows the first image at once instead of waiting a tick; the post-increment leaves
            // the index on the next image for ChangeProductGraphics.
            Product_Graphics.Source = DrataTiaLiteGlobalVariables.productGraphics[DrataTiaLiteGlobalVariables.ProductGraphicsIndex++];

            // Loads the button image from the application's packaged resources by relative URI and
            // paints it as the cancel button's background.
            Uri uri = new Uri("Resources/Button_Image.png", UriKind.Relative);
            StreamResourceInfo streamResourceInfo = Application.GetResourceStream(uri);
            var BackgroundImage = BitmapFrame.Create(streamResourceInfo.Stream);
            ImageBrush ComputerImg = new ImageBrush();
            ComputerImg.ImageSource = BackgroundImage;
            DownloadingCancelBtn.Background = ComputerImg;
            DownloadingCancelBtn.Foreground = new SolidColorBrush(Colors.Black);

            this.MouseDown += Window_MouseDown;
        }

        /// <summary>
        /// Dragging with the left button anywhere on the window moves it; DragMove is only valid
        /// while the left button is down, hence the check.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Advances one image per tick and wraps around: with ProductGraphicsIndexMax 3 the images
        /// shown are 0, 1, 2, 0, 1 and so on. The index is shared global state, not a field of this
        /// window.
        /// </summary>
        private void ChangeProductGraphics(object sender, EventArgs e)
        {
            if (DrataTiaLiteGlobalVariables.ProductGraphicsIndex >= DrataTiaLiteGlobalVariables.ProductGraphicsIndexMax)
            {
                DrataTiaLiteGlobalVariables.ProductGraphicsIndex = 0;
            }
            Product_Graphics.Source = DrataTiaLiteGlobalVariables.productGraphics[DrataTiaLiteGlobalVariables.ProductGraphicsIndex++];
        }

        private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            ProgressBar pbObject = (ProgressBar)sender;
            // Alpha 0 makes the background brush fully transparent, so only the bar's fill is
            // visible.
            SolidColorBrush newSolidColorBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 211, 40));
            pbObject.Background = newSolidColorBrush;
        }

        private void LaunchInstallerForDrataTiaLite()
        {
            // Download completion arrives from DownloadManager, possibly on another thread; Invoke
            // runs the window changes on the application's UI thread and waits for them.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                Logger.WriteToLog("Downloading complete..Launching Installation");
                // Stops the image rotation so that no tick touches the window after it closes.
                productGraphicsTimer.Stop();

                // For these three license response codes the finish dialog opens directly; any
                // other code opens InstallingWindow.
                if (DrataTiaLiteGlobalVariables.TrialLicenseResponseCode == -100 || DrataTiaLiteGlobalVariables.TrialLicenseResponseCode == -3 || DrataTiaLiteGlobalVariables.TrialLicenseResponseCode == -8)
                {
                    InstallationFinishDlg obj1 = new InstallationFinishDlg();
                    obj1.Show();
                }
                else
                {
                    InstallingWindow obj = new InstallingWindow();
                    obj.Show();
                }

                // Unsubscribes before closing so the long-lived DownloadManager stops calling into
                // this closed window.
                DownloadManager.Instance.OnDownloadCompleted -= OnDownloadCompleted;
                DownloadManager.Instance.OnProgressUpdate -= UpdateDownloadProgress;
                this.Close();
            }));
        }

        /// <summary>
        /// Builds the media list from a fixed manifest location and starts the download. Any
        /// exception is logged, shown and ends the process. This includes a missing XML node or
        /// attribute and a non-numeric size.
        /// </summary>
        public void StartDownloading()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader xmlReader = XMLProcessing.GetXMLData("https://media.cdn.example/v1/dratatia/SPB172/SPB%2017.2/DRATATIA/BASE/SPBLiteXML.xml", string.Empty, string.Empty);
                if (xmlReader != null)
                {
                    // With no resolver, the reader does not fetch external resources such as DTDs
                    // referenced by the manifest.
                    xmlReader.XmlResolver = null;
                    xmlDoc.Load(xmlReader);
                }
                // Stores the optional directory and file lists in globals before the required
                // nodes are read.
                CreateDirectoryAndFilesEntry(xmlDoc);
                List<MediaInfo> lstMedias = new List<MediaInfo>();
                // Each lookup takes the first matching element anywhere in the document. If no
                // reader was returned the document is empty, SelectSingleNode returns null, and
                // the access throws into the catch below.
                string strProduct = xmlDoc.SelectSingleNode("descendant::PRODUCT").InnerText;
                string strReleaseVersion = xmlDoc.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string strMediaType = xmlDoc.SelectSingleNode("descendant::MEDIA").Attributes["TYPE"].Value;
                string strMediaPath = xmlDoc.SelectSingleNode("descendant::MEDIAPATH").InnerText;
                DrataTiaLiteGlobalVariables.SetupExePath = strMediaPath;

                List<FileUrlAndChecksum> lstURLAndChecksum = new List<FileUrlAndChecksum>();
                // Every child of FILES is treated as one file. Its text is a path relative to the
                // media folder, and it must carry checksum and size attributes.
                XmlNodeList xmlNodeList = xmlDoc.SelectSingleNode("descendant::FILES").ChildNodes;

                // DownloadPath format ..
                string strDownloadPath = "https://media.cdn.example/v1/dratatia" + strMediaPath;
                string strFileUrl, strChecksum;
                long fileSize, TotalFileSize = 0;

                foreach (XmlNode DownloadNode in xmlNodeList)
                {
                    // URL = base + MEDIAPATH + file text, with no separator added, so the manifest
                    // values must supply any slashes.
                    strFileUrl = strDownloadPath + DownloadNode.InnerText;
                    strChecksum = DownloadNode.Attributes["checksum"].Value;
                    lstURLAndChecksum.Add(new FileUrlAndChecksum(strFileUrl, strChecksum));

                    fileSize = long.Parse(DownloadNode.Attributes["size"].Value);
                    // Example: sizes 400 and 600 give a TotalFileSize of 1000, which
                    // UpdateDownloadProgress later divides by.
                    TotalFileSize += fileSize;
                }
                TotalBytesToBeDownloaded = TotalFileSize;
                mediaName = strProduct + strReleaseVersion;
                // The download target folder is the temporary download folder followed by
                // MEDIAPATH.
                MediaInfo eachMedia = new MediaInfo(mediaName, strReleaseVersion, strMediaType, DrataTiaLiteGlobalVariables.strTempDownloadFolder + strMediaPath,
                    lstURLAndChecksum, TotalFileSize, DrataTiaLiteGlobalVariables.confResponse, strMediaPath, false);
                lstMedias.Add(eachMedia);

                // Start runs only while IsFirstOccurance is true. Otherwise the list built here is
                // dropped, while the totals and mediaName set above still apply to progress
                // updates.
                if (DownloadManager.Instance.IsFirstOccurance)
                {
                    string strDownloadServerPath = "https://media.cdn.example/v1/dratatia";
                    DownloadManager.Instance.Start(lstMedias, strDownloadServerPath);
                    DownloadManager.Instance.Owner = this;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception occured while starting downloading.." + ex.Message.ToString());
                MessageBox.Show(ex.Message.ToString(), DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                // Ends the process with exit code 0 once the user dismisses the error.
                Environment.Exit(0);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Trial-media variant. The manifest URL comes from a global, and each file's URL is
        /// derived from a hash returned by a download service chosen by the server flags. Errors
        /// end the process as in StartDownloading.
        /// </summary>
        public void StartDownloadingEvalMedia()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader xmlReader = XMLProcessing.GetXMLData(DrataTiaLiteGlobalVariables.strXMLServerPath, string.Empty, string.Empty);
                if (xmlReader != null)
                {
                    xmlReader.XmlResolver = null;
                    xmlDoc.Load(xmlReader);
                }
                CreateDirectoryAndFilesEntry(xmlDoc);
                List<MediaInfo> lstMedias = new List<MediaInfo>();
                string strProduct = xmlDoc.SelectSingleNode("descendant::PRODUCT").InnerText;
                string strReleaseVersion = xmlDoc.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string strMediaType = xmlDoc.SelectSingleNode("descendant::MEDIA").Attributes["TYPE"].Value;
                string strMediaPath = xmlDoc.SelectSingleNode("descendant::MEDIAPATH").InnerText;
                DrataTiaLiteGlobalVariables.SetupExePath = strMediaPath;

                List<FileUrlAndChecksum> lstURLAndChecksum = new List<FileUrlAndChecksum>();
                XmlNodeList xmlNodeList = xmlDoc.SelectSingleNode("descendant::FILES").ChildNodes;

                // DownloadPath format ..
                string strDownloadPath = null;
                // The dev flag wins over the regression flag, and with neither set the production
                // service is used; the same precedence picks the server root further down.
                if (DrataTiaLiteGlobalVariables.bUseDevServer)
                {
                    strDownloadPath = "https://dev.downloads.example/dratatia/tpf_ws/dlh?bundle_name=DrataTia_Trial&ttl=120000&dir=" + strMediaPath;
                }
                else if (DrataTiaLiteGlobalVariables.bUseRegressionServer)
                {
                    strDownloadPath = "https://test.downloads.example/dratatia/tpf_ws/dlh?bundle_name=DrataTia_Trial&ttl=120000&dir=" + strMediaPath;

                }
                else
                {
                    strDownloadPath = "https://downloads.example/dratatia/tpf_ws/dlh?bundle_name=DrataTia_Trial&ttl=120000&dir=" + strMediaPath;
                }

                Logger.WriteToLog("strDownloadPath Path: " + strDownloadPath);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(strDownloadPath);
                httpRequest.Method = "GET";

                // HTTP Basic authentication: "user:password" is encoded with the system's default
                // ANSI code page and then in Base64.
                string ApiCredentials = DrataTiaLiteGlobalVariables.Username + ":" + DrataTiaLiteGlobalVariables.password;
                httpRequest.Headers["Authorization"] = "Basic " +
                    Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(ApiCredentials));

                // GetResponse throws a WebException for HTTP error statuses, which lands in the
                // catch below.
                WebResponse httpResponse = httpRequest.GetResponse();
                Stream responseStream = httpResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream);
                string strJson = streamReader.ReadToEnd();
                streamReader.Close();
                httpResponse.Close();

                // JavaScriptSerializer maps the JSON keys code, message and hash to the same-named
                // properties. The code arrives as a string, and int.Parse throws if it is not
                // numeric.
                EncryptedpathServiceResponse objEncryptedpathServiceResponse = new JavaScriptSerializer().Deserialize<EncryptedpathServiceResponse>(strJson);
                int iResponseCode = int.Parse(objEncryptedpathServiceResponse.code);
                string encryptedUrlToMediaFolder = string.Empty;
                // Only code 0 is success; any other code throws with the service's message, which
                // the catch shows before exiting.
                switch (iResponseCode)
                {
                    case 0: // Success
                        encryptedUrlToMediaFolder = objEncryptedpathServiceResponse.hash;
                        break;

                    default:
                        throw new Exception(objEncryptedpathServiceResponse.message);
                }

                // Logs only whether a hash arrived, not the hash itself.
                Logger.WriteToLog("encryptedUrlToMediaFolder received: " + (!string.IsNullOrEmpty(encryptedUrlToMediaFolder)).ToString());
                
                string strFileUrl, strChecksum;
                long fileSize, TotalFileSize = 0;

                // With an empty hash, no file is added and the total stays 0.
                if (!string.IsNullOrEmpty(encryptedUrlToMediaFolder))
                {
                    // Position just after the last '/'. With no '/', LastIndexOf gives -1 and the
                    // index becomes 0, so the file name is put in front of the whole hash.
                    int indexOfStartOfAuthSecurityToken = encryptedUrlToMediaFolder.LastIndexOf("/") + 1;
                    foreach (XmlNode DownloadNode in xmlNodeList)
                    {
                        // Inserts the file name between the hash's folder part and its final
                        // segment. Example: hash "x/y/Q" and file text "f" give index 4 and "x/y/"
                        // + "f" + "Q" = "x/y/fQ".
                        strFileUrl = encryptedUrlToMediaFolder.Substring(0, indexOfStartOfAuthSecurityToken) + DownloadNode.InnerText + encryptedUrlToMediaFolder.Substring(indexOfStartOfAuthSecurityToken, encryptedUrlToMediaFolder.Length - indexOfStartOfAuthSecurityToken);
                        strChecksum = DownloadNode.Attributes["checksum"].Value;
                        lstURLAndChecksum.Add(new FileUrlAndChecksum(strFileUrl, strChecksum));

                        fileSize = long.Parse(DownloadNode.Attributes["size"].Value);
                        TotalFileSize += fileSize;
                    }
                }
                TotalBytesToBeDownloaded = TotalFileSize;
                mediaName = strProduct + strReleaseVersion;
                MediaInfo eachMedia = new MediaInfo(mediaName, strReleaseVersion, strMediaType, DrataTiaLiteGlobalVariables.strTempDownloadFolder + strMediaPath,
                    lstURLAndChecksum, TotalFileSize, DrataTiaLiteGlobalVariables.confResponse, strMediaPath, false);
                lstMedias.Add(eachMedia);

                if (DownloadManager.Instance.IsFirstOccurance)
                {
                    string strDownloadServerPath = null;
                    if (DrataTiaLiteGlobalVariables.bUseDevServer)
                    {
                        strDownloadServerPath = "https://dev.downloads.example/";
                    }
                    else if (DrataTiaLiteGlobalVariables.bUseRegressionServer)
                    {
                        strDownloadServerPath = "https://test.downloads.example/";
                    }
                    else
                    {
                        strDownloadServerPath = "https://downloads.example/";
                    }

                    DownloadManager.Instance.Start(lstMedias, strDownloadServerPath);
                    DownloadManager.Instance.Owner = this;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception occured while starting downloading.." + ex.Message.ToString());
                MessageBox.Show(ex.Message.ToString(), DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Copies the child nodes of DIRECTORIES and OPENFILES into globals; a missing section
        /// leaves the matching global as it was.
        /// </summary>
        private void CreateDirectoryAndFilesEntry(XmlDocument objXmlDoc)
        {
            if (objXmlDoc.SelectSingleNode("descendant::DIRECTORIES") != null)
            {
                DrataTiaLiteGlobalVariables.DirNodeList = objXmlDoc.SelectSingleNode("descendant::DIRECTORIES").ChildNodes;
            }
            if (objXmlDoc.SelectSingleNode("descendant::OPENFILES") != null)
            {
                DrataTiaLiteGlobalVariables.FileNodeList = objXmlDoc.SelectSingleNode("descendant::OPENFILES").ChildNodes;
            }
        }

        #region Button clicks
        private void DownloadingCancelBtnClickCB(object sender, RoutedEventArgs e)
        {
            CancelDownloadingAndExit();
        }
        #endregion Button clicks

        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            CancelDownloadingAndExit();
        }

        /// <summary>
        /// Asks for confirmation only while a media is downloading or paused, and any answer other
        /// than Yes keeps the window open. Otherwise it stops every download and exits the process.
        /// Before exiting, it reports the cancellation to the portal when CheckIfProductIsInstalled
        /// returns false.
        /// </summary>
        private void CancelDownloadingAndExit()
        {
            if (DownloadManager.Instance.MediaDownloadController.IsAnyMediaGettingDownloaded ||
                DownloadManager.Instance.MediaDownloadController.IsAnyMediaPaused)
            {
                string strCancelDownloadingMsg = string.Format("Are you sure you want to cancel the Northwind DrataTia {0} 17.2 installer download?", "Trial");

                MessageBoxResult result = MessageBox.Show(this, strCancelDownloadingMsg, DrataTiaLiteGlobalVariables.MessageBoxTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            Logger.WriteToLog("Cancel Downloading & exiting");
            DownloadManager.Instance.MediaDownloadController.StopPausedAndCurrentMedias();
            if (!DrataTiaLiteUtil.CheckIfProductIsInstalled("{2D444666-5875-4B28-9ED8-15F750802BF5}"))
            {
                DrataTiaLiteUtil.UpdateStatusToPortal("DrataTia_Trial", -2, "User cancelled installation");
            }
            Environment.Exit(0);
            Application.Current.Shutdown();
        }

        private void Minimize_MouseLeftButtonUP(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            // Process.Start opens the document with the system's default handler. Any failure is
            // swallowed, and the finally block marks the event handled in every case.
            try
            {
                Process.Start("https://www.docs.example/files/DrataTia_Trial_Installation.pdf");
            }
            catch (Exception)
            {
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            // Same pattern as the installation-help link, for the system requirements document.
            try
            {
                Process.Start("https://www.docs.example/files/DrataTia_Trial_System_Requirements.pdf");
            }
            catch (Exception)
            {
            }
            finally
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only the Media completion type launches the installer, and other completion types are
        /// ignored. The null check covers the case where no handler is attached.
        /// </summary>
        private void OnDownloadCompleted(object sender, DownloadCompletedEventArgs downloadCompletedEventArgs)
        {
            if (downloadCompletedEventArgs.DownloadCompleted == DownloadCompletedType.Media)
            {
                if (onDrataTiaMediaDownload != null)
                {
                    onDrataTiaMediaDownload();
                }
            }
        }

        /// <summary>
        /// bytesDownloaded is a delta added to a running total. When called off the UI thread, the
        /// method re-enters itself synchronously through the dispatcher and returns.
        /// </summary>
        public void UpdateDownloadProgress(string mediaName, long bytesDownloaded)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new DelegateUpdateProgessCallback(UpdateDownloadProgress), mediaName, bytesDownloaded);
                return;
            }

            if (mediaName != this.mediaName)
            {
                return;
            }

            // Guards the running total; once marshalled, all updates run on the UI thread.
            lock (_lockObject)
            {
                this.BytesDownloaded += bytesDownloaded;

                // A zero or negative total is raised to 1. With 1000 bytes expected, the bar then
                // shows 1% rather than 0%.
                if (BytesDownloaded <= 0)
                {
                    BytesDownloaded = 1;
                }
                // Ceiling rounds any partial percent up: 150 of 1000 bytes gives 15, and 151 gives
                // ceiling(15.1) = 16. Values over 100 are ignored; they occur when more bytes
                // arrive than the manifest sizes add up to.
                long downloadPercentage = (long)Math.Ceiling((double)(BytesDownloaded * 100) / (double)TotalBytesToBeDownloaded);
                if (downloadPercentage <= 100)
                    this.pbStatus.Value = downloadPercentage;  // Progress Bar - Control
            }
        }

        public long BytesDownloaded { get; set; }
        /// <summary>
        /// Sum of the manifest's size attributes, set by the start methods.
        /// </summary>
        public long TotalBytesToBeDownloaded { get; set; }
        private object _lockObject = new object();
    }

    /// <summary>
    /// Shape of the service's JSON reply. Code "0" means the hash holds the media URL that file
    /// names are inserted into; for any other code, the message is shown.
    /// </summary>
    class EncryptedpathServiceResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        public string hash { get; set; } 
    }
}
