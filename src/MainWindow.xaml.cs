/*
 * Drives the installer's first window. The constructor first reads release metadata from a server
 * to learn the media size. It then fills the installation and home directory fields from an
 * existing installation, the HOME variable, automation parameters or drive-based defaults, and
 * either waits for the user or, in automation mode, starts at once. StartMediaDownload checks both
 * paths and the free disk space, creates the folders, copies the choices into static fields of
 * DrataTiaLiteGlobalVariables and opens the next window. It then starts a thread that polls a
 * license service and closes this window; later windows read the shared static fields.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.IO;
using System.Management;
using System.Text;
using System.Web;
using System.Net;
using System.Diagnostics;
using System.Web.Script.Serialization;
using System.Xml;
using System.Threading;

namespace AlsaBex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The order matters: the UI must be built before the controls are set, and StartXMLReading
        /// must fill MediaSize before any automated StartMediaDownload runs its disk space check.
        /// </summary>
        public MainWindow()
        {
            Logger.WriteToLog("Main Window loading Start");
            InitializeComponent();
            // The window has no border, so this handler is what lets the user drag it (see
            // Window_MouseDown).
            this.MouseDown += new MouseButtonEventHandler(Window_MouseDown);

            Title = DrataTiaLiteGlobalVariables.StatusBarText;
            WelcomeText.Text = DrataTiaLiteGlobalVariables.strWelcomeText;
            ReleaseText.Text = "17.2 Release";
            // In trial-extend mode the two radio buttons choose between updating the license only
            // (button 1, preselected) and a full reinstall (button 2).
            if (DrataTiaLiteGlobalVariables.bIsTrialExtend)
            {
                SelectDesignLbl.Text = "Select Installation type";
                MediaTypeRadioBtn1.Content = "Update license for DrataTia Trial";
                MediaTypeRadioBtn1.IsChecked = true;
                MediaTypeRadioBtn2.Content = "Reinstall DrataTia Trial";
            }
            else
            {
                // Outside trial-extend mode the selection rows get zero star height, so they take
                // no space, and EmptyRow's 25.8 star weight absorbs the freed height.
                SelectDesignRow.Height = new GridLength(0, GridUnitType.Star);
                RadioBtnRow.Height = new GridLength(0, GridUnitType.Star);
                SepratorRow.Height = new GridLength(0, GridUnitType.Star);
                EmptyRow.Height = new GridLength(25.8, GridUnitType.Star);
                // Collapsing button 1 matters later: StartMediaDownload opens InstallingWindow
                // only when button 1 is both checked and visible, so normal installs always take
                // the Downloading path.
                MediaTypeRadioBtn1.Visibility = Visibility.Collapsed;
                MediaTypeRadioBtn2.Visibility = Visibility.Collapsed;
            }

            TitleText.Text = "This wizard will install DrataTia Trial product to your desktop.";
            // Reads the server metadata; on any failure the process exits here, so nothing below
            // runs.
            StartXMLReading();
            // When the product code is already installed, the paths come from that installation
            // and are locked, instead of from defaults or directory arguments.
            if (true == DrataTiaLiteUtil.CheckIfProductIsInstalled("{2D444666-5875-4B28-9ED8-15F750802BF5}"))
            {
                SetInstallationAndHomeDirPath();
                if (true == DrataTiaLiteGlobalVariables.bIsAutomationMode)
                {
                    // For an installed product only the shortcut switch is read; /installationdir
                    // and /homedir are not parsed, because the installation folder is fixed by the
                    // existing install.
                    ProcessDesktopShortcutCommandLineArgument();
                    StartMediaDownload();
                }
                else
                {
                    SetGUIModeDefaultValueForInstalledProduct(0);
                }
            }
            else
            {
                if (true == DrataTiaLiteGlobalVariables.bIsAutomationMode)
                {
                    // A fresh automated install parses the directory and shortcut switches, then
                    // starts without user input.
                    ProcessCommandLineArgs();
                    StartMediaDownload();
                }
                else
                {
                    SetGUIModeDefaultValue();
                }
            }
        }

        /// <summary>
        /// Locks both path fields and their browse buttons, so an installed product keeps its
        /// existing folders, and leaves the desktop shortcut checked by default.
        /// </summary>
        void SetGUIModeDefaultValueForInstalledProduct(int nPCBLite)
        {
            InstallationDirPath.IsEnabled = false;
            BrowseInstallationFolderBtn.IsEnabled = false;
            HomeDirPath.IsEnabled = false;
            HomeDirBtn.IsEnabled = false;
            InstallButton.Focus();
            CreateDesktopShortcut.IsChecked = true;
        }

        /// <summary>
        /// Asks DrataTiaLiteUtil for the installed product's folder. Null falls back to the
        /// drive-based default, which stays editable; a found folder is stored and its controls are
        /// disabled.
        /// </summary>
        void SetInstallationAndHomeDirPath()
        {
            string strInstallFolder = DrataTiaLiteUtil.GetInstallationDirectory("{2D444666-5875-4B28-9ED8-15F750802BF5}");
            if (null == strInstallFolder)
            {
                SetDefaultInstallationDirPath();
            }
            else
            {
                DrataTiaLiteGlobalVariables.InstallationFolder = strInstallFolder;
                InstallationDirPath.Text = strInstallFolder;
                InstallationDirPath.IsEnabled = false;
                BrowseInstallationFolderBtn.IsEnabled = false;
            }

            // Only null, meaning HOME is undefined, triggers the default; a defined HOME is used
            // as it is, and the home field stays editable.
            string strHomeFolder = System.Environment.GetEnvironmentVariable("HOME");
            if (null == strHomeFolder)
            {
                SetDefaultHomeDirPath();
            }
            else
            {
                DrataTiaLiteGlobalVariables.HomeDirFolder = strHomeFolder;
                HomeDirPath.Text = strHomeFolder;
            }
        }

        /// <summary>
        /// Picks the release XML URL from the entry assembly version, then stores the SIZE value
        /// from that XML in MediaSize, which CheckIfDriveHasEnoughSpace and the space messages
        /// treat as megabytes.
        /// </summary>
        private void StartXMLReading()
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                Version Installer_Version = Assembly.GetEntryAssembly().GetName().Version;
                string minorStr = Installer_Version.Minor.ToString();

                // Only a two-digit minor version is padded to three digits: 72 becomes "072",
                // while 5 stays "5" and 172 stays "172".
                if (minorStr.Length == 2)
                {
                    minorStr = "0" + minorStr;
                }

                // The dev flag wins over the regression flag; with neither flag set, the
                // production path is used.
                if (DrataTiaLiteGlobalVariables.bUseDevServer)
                {
                    DrataTiaLiteGlobalVariables.strXMLServerPath = "https://sw.downloads.example/id_dev/id/DrataTia_Trial/version" + minorStr + "/spb_trial_releases.xml";
                }
                else if (DrataTiaLiteGlobalVariables.bUseRegressionServer)
                {
                    DrataTiaLiteGlobalVariables.strXMLServerPath = "https://sw.downloads.example/id_regr/id/DrataTia_Trial/version" + minorStr + "/spb_trial_releases.xml";
                }
                else
                {
                    DrataTiaLiteGlobalVariables.strXMLServerPath = "https://sw.downloads.example/id/DrataTia_Trial/version" + minorStr + "/spb_trial_releases.xml";
                }

                Logger.WriteToLog("DrataTiaLiteGlobalVariables.strXMLServerPath Path: " + DrataTiaLiteGlobalVariables.strXMLServerPath);

                XmlTextReader reader = XMLProcessing.GetXMLData(DrataTiaLiteGlobalVariables.strXMLServerPath, String.Empty, String.Empty);

                // A null reader skips loading without any message, so MediaSize keeps whatever
                // value it already had.
                if (null != reader)
                {
                    doc.Load(reader);
                    // Takes the first SIZE element anywhere in the document. A missing node throws
                    // here, and the catch below ends the process.
                    string strMediaSize = doc.SelectSingleNode("descendant::SIZE").InnerText;
                    int nLength = strMediaSize.Length;

                    //Remove last 2 characters
                    strMediaSize = strMediaSize.Substring(0, nLength - 2);

                    // A non-numeric remainder makes Convert.ToInt64 throw; for example "1500" plus
                    // a two-character suffix gives 1500.
                    DrataTiaLiteGlobalVariables.MediaSize = Convert.ToInt64(strMediaSize);
                }
            }
            catch (Exception)
            {
                // Any failure in reading, network access, parsing or conversion ends up here, and
                // the installer exits with code 0 after the message is closed.
                System.Windows.MessageBox.Show(string.Format("Unable to start the DrataTia {0} installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local Northwind Channel Partner.", "Trial"),
                    DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                System.Environment.Exit(0);
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Parses strAutomationParameters by searching the text for switches; each missing or empty
        /// directory switch falls back to its default path.
        /// </summary>
        private void ProcessCommandLineArgs()
        {
            if (DrataTiaLiteGlobalVariables.strAutomationParameters.Contains("/installationdir"))
            {
                Logger.WriteToLog("Installation Directory path argument received in automation");
                // The value starts after the first '=' that follows the switch and ends before the
                // next '/', so for "/installationdir=D:\Apps" the result is "D:\Apps".
                int nIndex = DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf("/installationdir");
                int nIndexOfEqualTo = DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf('=', nIndex);
                DrataTiaLiteGlobalVariables.InstallationFolder = GetTextBetweenQuotes(nIndexOfEqualTo);

                InstallationDirPath.Text = DrataTiaLiteGlobalVariables.InstallationFolder;
                // An empty value, such as "/installationdir=" followed directly by another switch,
                // is replaced by the default path, which also rewrites the text field.
                if (0 == DrataTiaLiteGlobalVariables.InstallationFolder.Length)
                {
                    Logger.WriteToLog("Installation Directory path argument received in automation as empty path..so setting default path");
                    SetDefaultInstallationDirPath();
                }
                else
                {
                    Logger.WriteToLog("Installation Directory path received through automation is " + DrataTiaLiteGlobalVariables.InstallationFolder);
                }
            }
            else
            {
                Logger.WriteToLog("Installation Directory path argument not received in automation..so setting default path");
                SetDefaultInstallationDirPath();
            }

            // Same extraction as for the installation directory, applied to the home directory
            // switch.
            if (DrataTiaLiteGlobalVariables.strAutomationParameters.Contains("/homedir"))
            {
                Logger.WriteToLog("Home Directory path argument received in automation");
                int nIndex = DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf("/homedir");
                int nIndexOfEqualTo = DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf('=', nIndex);
                DrataTiaLiteGlobalVariables.HomeDirFolder = GetTextBetweenQuotes(nIndexOfEqualTo);

                HomeDirPath.Text = DrataTiaLiteGlobalVariables.HomeDirFolder;
                if (0 == DrataTiaLiteGlobalVariables.HomeDirFolder.Length)
                {
                    Logger.WriteToLog("Home Directory path argument received in automation as empty path..so setting default path");
                    SetDefaultHomeDirPath();
                }
                else
                {
                    Logger.WriteToLog("Home Directory path received through automation is " + DrataTiaLiteGlobalVariables.HomeDirFolder);
                }
            }
            else
            {
                Logger.WriteToLog("Home Directory path argument not received in automation..so setting default path");
                SetDefaultHomeDirPath();
            }

            // The shortcut switch is read last, after both paths, and is shared with the
            // installed-product path in the constructor.
            ProcessDesktopShortcutCommandLineArgument();
        }

        /// <summary>
        /// The switch being present checks the box. In automation its absence unchecks it, which
        /// overrides the checked default used in GUI mode.
        /// </summary>
        private void ProcessDesktopShortcutCommandLineArgument()
        {
            if (DrataTiaLiteGlobalVariables.strAutomationParameters.Contains("/desktopshortcut"))
            {
                Logger.WriteToLog("Desktop shortcut argument received in automation");
                CreateDesktopShortcut.IsChecked = true;
            }
            else
            {
                Logger.WriteToLog("Desktop shortcut argument not received in automation");
                CreateDesktopShortcut.IsChecked = false;
            }
        }

        /// <summary>
        /// With 0, only the presence of /pcb is accepted (it selects button 2); otherwise the
        /// method returns false. With any other value, /pcb selects button 2 and its absence
        /// selects button 1. Every path that selects a button returns true.
        /// </summary>
        private bool ProcessCommandLineArgsForInstallType(int nPCBLite)
        {
            if (0 == nPCBLite)
            {
                if (DrataTiaLiteGlobalVariables.strAutomationParameters.Contains("/pcb"))
                {
                    Logger.WriteToLog("PCB mode selected through Automation parameter");
                    MediaTypeRadioBtn2.IsChecked = true;
                }
                else
                {
                    Logger.WriteToLog("PCB Lite is already installed..so can not install PSP");
                    return false;
                }
            }
            else
            {
                if (DrataTiaLiteGlobalVariables.strAutomationParameters.Contains("/pcb"))
                {
                    Logger.WriteToLog("PCB mode selected through Automation parameter");
                    MediaTypeRadioBtn2.IsChecked = true;
                }
                else
                {
                    Logger.WriteToLog("PSP mode selected through Automation parameter");
                    MediaTypeRadioBtn1.IsChecked = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Despite the name, no quote characters are involved: the argument is the index of '=' and
        /// the result runs from the next character up to, not including, the next '/', or to the
        /// end. For "/homedir=E:\Data", '=' sits at index 8 and Substring(9) gives "E:\Data".
        /// </summary>
        private string GetTextBetweenQuotes(int nQuotesStart)
        {
            int nQuotesEnd = DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf('/', nQuotesStart + 1);
            string strText;
            if (-1 != nQuotesEnd)
            {
                strText = DrataTiaLiteGlobalVariables.strAutomationParameters.Substring((nQuotesStart+1), (nQuotesEnd-(nQuotesStart+1)));
            }
            else
            {
                strText = DrataTiaLiteGlobalVariables.strAutomationParameters.Substring(nQuotesStart + 1);
            }

            return strText;
        }

        /// <summary>
        /// Defaults for a fresh install in GUI mode: shortcut checked, paths filled and button 1
        /// selected. In normal mode button 1 is collapsed, so this selection does not send the user
        /// to InstallingWindow.
        /// </summary>
        private void SetGUIModeDefaultValue()
        {
            InstallButton.Focus();
            CreateDesktopShortcut.IsChecked = true;

            SetInstallationAndHomeDirPath();

            MediaTypeRadioBtn1.IsChecked = true;
        }

        /// <summary>
        /// Uses only the first character of SystemRoot as the drive letter, so "C:\Windows" puts
        /// the default folder under the root of drive C.
        /// </summary>
        private void SetDefaultInstallationDirPath()
        {
            string strSystemDrive = System.Environment.GetEnvironmentVariable("SystemRoot");
            DrataTiaLiteGlobalVariables.InstallationFolder = strSystemDrive[0] + @":\Northwind\SPB_17.2";
            InstallationDirPath.Text = DrataTiaLiteGlobalVariables.InstallationFolder;
        }

        /// <summary>
        /// Same drive rule as the default installation path; the fixed data folder goes under the
        /// system drive's root.
        /// </summary>
        private void SetDefaultHomeDirPath()
        {
            string strSystemDrive = System.Environment.GetEnvironmentVariable("SystemRoot");
            DrataTiaLiteGlobalVariables.HomeDirFolder = strSystemDrive[0] + @":\SPB_Data";
            HomeDirPath.Text = DrataTiaLiteGlobalVariables.HomeDirFolder;
        }

        /// <summary>
        /// Drive must equal a DriveInfo.Name exactly, such as "D:\", which is the form
        /// StartMediaDownload builds with Substring(0, 3). A drive that is not ready never passes.
        /// </summary>
        private bool CheckIfDriveHasEnoughSpace(string Drive)
        {
            Logger.WriteToLog("Checking for memory space");
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            // The limit is in bytes: a MediaSize of 1500 needs more than 1500 * 4 * 1048576 =
            // 6,291,456,000 bytes free, and long arithmetic keeps this from overflowing.
            foreach (DriveInfo d in allDrives)
            {
                // To Check for Free Space 
                //Ensures the drive has at least 4x media size free space available
                if (d.Name == Drive && d.IsReady == true && d.AvailableFreeSpace > ((DrataTiaLiteGlobalVariables.MediaSize * 4) * (1024 * 1024)))
                {
                    Logger.WriteToLog("Memory space avaialble");
                    return true;
                }
            }

            Logger.WriteToLog("Enough memory space is not available");
            return false;
        }

        ///<summary>
        /// Mousedown event handler where we explicitly move the window which is not resizeable and has no border.
        ///</summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag; DragMove has to be called while that button is
            // held down.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        ///<summary>
        /// Event handler where we will open our pdf with respect to application on which we are clicking.
        ///</summary>
        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            // Opens the help document with the shell's default handler. Any failure is silently
            // ignored, and the event is always marked handled so WPF does not try to navigate the
            // hyperlink itself.
            Logger.WriteToLog("Opening up Installation Help page");
            try
            {
                Process.Start("https://www.product.example/files/DrataTia_Trial_Installation.pdf");
            }
            catch (Exception)
            {
            }
                finally
            {
                e.Handled = true;
            }
        }

        ///<summary>
        /// Event handler where we will open our pdf with respect to application on which we are clicking.
        ///</summary>
        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            // Same pattern as the help link, for the system requirements document.
            Logger.WriteToLog("Opening up System Requirement page");
            try
            {
                Process.Start("https://www.product.example/files/DrataTia_Trial_System_Requirements.pdf");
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
        /// Shared by the Install button and automation. The checks run in this order: path roots,
        /// disk space, folder creation, storing the globals, opening the next window, starting
        /// license polling, and closing. An early return leaves this window open for correction.
        /// </summary>
        private void StartMediaDownload()
        {
            // Only the root of the path must exist. "D:\New\Folder" passes if D:\ exists, because
            // the folders are created below; a relative path has an empty root and is rejected.
            if (false == Directory.Exists(System.IO.Path.GetPathRoot(InstallationDirPath.Text)))
            {
                System.Windows.MessageBox.Show("Invalid Installation directory path", DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                // In automation no user can correct the path, so the process exits; in GUI mode
                // the field gets focus instead.
                if (true == DrataTiaLiteGlobalVariables.bIsAutomationMode)
                {
                    System.Environment.Exit(0);
                    System.Windows.Application.Current.Shutdown();
                }

                InstallationDirPath.Focus();
                return;
            }

            if (false == Directory.Exists(System.IO.Path.GetPathRoot(HomeDirPath.Text)))
            {
                System.Windows.MessageBox.Show("Invalid Home directory path", DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                if (true == DrataTiaLiteGlobalVariables.bIsAutomationMode)
                {
                    System.Environment.Exit(0);
                    System.Windows.Application.Current.Shutdown();
                }

                HomeDirPath.Focus();
                return;
            }

            DrataTiaLiteGlobalVariables.InstallationFolder = InstallationDirPath.Text;
            // The first three characters are taken as the drive, so "D:\Apps" gives "D:\" for the
            // free-space lookup.
            string strInstallationDrive = DrataTiaLiteGlobalVariables.InstallationFolder.Substring(0, 3);

            // A fresh install always checks free space. In trial-extend mode only a reinstall
            // (button 2) is checked, so a license-only update skips the check.
            if (false == DrataTiaLiteGlobalVariables.bIsTrialExtend)
            {
                if (false == CheckIfDriveHasEnoughSpace(strInstallationDrive))
                {
                    System.Windows.MessageBox.Show(string.Format("There is insufficient disk space for installing Northwind DrataTia {0} in the location you have specified. Select another location that has at least {1}MB available.",
                        "Trial", (DrataTiaLiteGlobalVariables.MediaSize * 4).ToString()), DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    InstallationDirPath.Focus();
                    return;
                }
            }
            else
            {
                // IsChecked is a nullable bool, and this cast would throw if it were null; the
                // buttons are only ever set to true.
                if ((bool)MediaTypeRadioBtn2.IsChecked && false == CheckIfDriveHasEnoughSpace(strInstallationDrive))
                {
                    System.Windows.MessageBox.Show(string.Format("There is insufficient disk space for installing Northwind DrataTia {0} in the location you have specified. Select another location that has at least {1}MB available.",
                        "Trial", (DrataTiaLiteGlobalVariables.MediaSize * 4).ToString()), DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    InstallationDirPath.Focus();
                    return;
                }
            }

            //If Installtion Path does not exist.. it will be created
            if (!Directory.Exists(DrataTiaLiteGlobalVariables.InstallationFolder))
            {
                // CreateDirectory also creates any missing parent folders, which is why only the
                // root was checked above.
                Directory.CreateDirectory(DrataTiaLiteGlobalVariables.InstallationFolder);
            }

            DrataTiaLiteGlobalVariables.HomeDirFolder = HomeDirPath.Text;
            //If Home Path does not exist.. it will be created
            if (!Directory.Exists(DrataTiaLiteGlobalVariables.HomeDirFolder))
            {
                Directory.CreateDirectory(DrataTiaLiteGlobalVariables.HomeDirFolder);
            }

            DrataTiaLiteGlobalVariables.CreateDesktopShortcut = (bool)CreateDesktopShortcut.IsChecked;
            // The download folder lies inside the installation folder, which exists at this point.
            DrataTiaLiteGlobalVariables.strTempDownloadFolder = DrataTiaLiteGlobalVariables.InstallationFolder + "\\dratatia";

            Logger.WriteToLog("Starting downloading media parameters are.." + 
                "\nCreate Desktop Icon " + CreateDesktopShortcut.IsChecked +
                " Mode selected PCB " + MediaTypeRadioBtn2.IsChecked + " Mode Selected pSpice " + MediaTypeRadioBtn1.IsChecked +
                " Installation Dir: " + InstallationDirPath.Text + " Home Dir: " + HomeDirPath.Text);

            // Reached only in trial-extend mode with license update selected; every other case
            // downloads the media.
            if ((bool)MediaTypeRadioBtn1.IsChecked && Visibility.Visible == MediaTypeRadioBtn1.Visibility)
            {
                var installingWindow = new InstallingWindow();
                installingWindow.Show();
            }
            else
            {
                if (DrataTiaLiteGlobalVariables.bIsTrialExtend)
                {
                    // Marks the reinstall choice for later code that reads the globals.
                    DrataTiaLiteGlobalVariables.bTrialExtendWithReinstall = true;
                }

                Downloading download = new Downloading();
                download.Show();
                download.StartDownloadingEvalMedia();
            }

            // The thread is a foreground thread, so polling keeps the process alive after this
            // window closes, unless Environment.Exit ends it.
            Thread licenseThread = new Thread(new ThreadStart(CheckforLicenseReadiness));

            licenseThread.Start();
            // Closing happens right after the next window is shown and polling has started, so
            // this window takes no further part.
            Close();
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            StartMediaDownload();
        }

        /// <summary>
        /// Polls the license service while the shared TrialLicenseFetchingCount is below 15, adding
        /// one per attempt and sleeping 60 seconds between attempts. A final code forces the count
        /// to 15 so the loop stops; other code can read the count and TrialLicenseResponseCode to
        /// follow the progress.
        /// </summary>
        private void CheckforLicenseReadiness()
        {
            try
            {
                while (DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount < 15)
                {
                    DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount = DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount + 1;

                    HttpWebRequest request = null;
                    if (DrataTiaLiteGlobalVariables.bUseDevServer)
                    {
                        request = (HttpWebRequest)WebRequest.Create("https://dev.license.example/dratatia/tpf_ws/dlf?bundle_name=DrataTia_Trial");
                    }
                    else if (DrataTiaLiteGlobalVariables.bUseRegressionServer)
                    {
                        request = (HttpWebRequest)WebRequest.Create("https://regr.license.example/dratatia/tpf_ws/dlf?bundle_name=DrataTia_Trial");
                    }
                    else
                    {
                        request = (HttpWebRequest)WebRequest.Create("https://www.license.example/dratatia/tpf_ws/dlf?bundle_name=DrataTia_Trial");
                    }

                    request.Method = "GET";
                    string cridential = DrataTiaLiteGlobalVariables.Username + ":" + DrataTiaLiteGlobalVariables.password;
                    // Basic authentication over the shared credentials, encoded with the system's
                    // default ANSI code page before Base64.
                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(cridential));

                    // GetResponse throws a WebException for error HTTP statuses, and the outer
                    // catch turns that into an immediate stop.
                    WebResponse response = request.GetResponse();
                    Stream dataStream = response.GetResponseStream();
                    StreamReader sReader = new StreamReader(dataStream);

                    string responseContent = sReader.ReadToEnd();

                    sReader.Close();
                    response.Close();

                    JavaScriptSerializer objJsonSerializer = new JavaScriptSerializer();
                    LicenseServiceResponse objServiceResponse = objJsonSerializer.Deserialize<LicenseServiceResponse>(responseContent);

                    // A missing or non-numeric code makes Int32.Parse throw, which also stops
                    // polling through the catch.
                    int nResponseCode = Int32.Parse(objServiceResponse.code);
                    DrataTiaLiteGlobalVariables.TrialLicenseResponseCode = nResponseCode;

                    Logger.WriteToLog("TrialLicenseFetchingCount " + DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount);
                    Logger.WriteToLog("TrialLicenseResponceCode " + DrataTiaLiteGlobalVariables.TrialLicenseResponseCode);

                    switch (nResponseCode)
                    {
                        // These codes are final without a license; 0 is final with one. Any other
                        // code is retried after a minute until the count reaches 15.
                        case -100:
                        case -8:
                        case -3:
                        case 503:
                            DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount = 15;
                            break;
                        case 0:
                            DrataTiaLiteGlobalVariables.TrialLicense = objServiceResponse.license;
                            DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount = 15;
                            break;
                        default:
                            break;
                    }

                    // No sleep after a final code or after the last attempt, so the thread ends
                    // promptly.
                    if (DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount < 15)
                    {
                        Thread.Sleep(60000); 
                    }
                }
            }
            catch (Exception ex)
            {
                // The counter is forced to 15 so that anything watching it sees polling as
                // finished, even after a failure.
                DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount = 15;
                Logger.WriteToLog(@"An error occured when generating the license file.");
                Logger.WriteToLog("Details of error are: " + ex.Message);
                Logger.WriteToLog("Exception stack trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reopens the folder dialog until it returns OK or Cancel; any other result shows it
        /// again. Only the text box changes here; StartMediaDownload copies the value into the
        /// globals later.
        /// </summary>
        private void BrowseInstallationFolder(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLog("opening BrowseInstallationFolder");

            bool validDirSelected = false;
            while (!validDirSelected)
            {
                System.Windows.Forms.FolderBrowserDialog folderInstallationLocation = new System.Windows.Forms.FolderBrowserDialog();
                folderInstallationLocation.SelectedPath = InstallationDirPath.Text;
                System.Windows.Forms.DialogResult result = folderInstallationLocation.ShowDialog();
                switch (result)
                {
                    case System.Windows.Forms.DialogResult.OK:
                        var text = folderInstallationLocation.SelectedPath;
                        InstallationDirPath.Text = text;
                        InstallationDirPath.ToolTip = text;
                        validDirSelected = true;
                        Logger.WriteToLog("Installation folder changed to " + InstallationDirPath.Text);
                        break;
                    case System.Windows.Forms.DialogResult.Cancel:
                        validDirSelected = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the dialog once; any result other than OK leaves the home path unchanged.
        /// </summary>
        private void BrowseHomeFolder(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLog("opening BrowseHomeFolder");

            System.Windows.Forms.FolderBrowserDialog folderHomeLocation = new System.Windows.Forms.FolderBrowserDialog();
            folderHomeLocation.SelectedPath = HomeDirPath.Text;
            System.Windows.Forms.DialogResult result = folderHomeLocation.ShowDialog();
            switch (result)
            {
                case System.Windows.Forms.DialogResult.OK:
                    var Text = folderHomeLocation.SelectedPath;
                    HomeDirPath.Text = Text;
                    HomeDirPath.ToolTip = Text;
                    Logger.WriteToLog("Home folder changed to " + HomeDirPath.Text);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only logs the new state; the checkbox value is read later in StartMediaDownload.
        /// </summary>
        private void CreateDesktopShortcut_Click(object sender, RoutedEventArgs e)
        {
            if (false == CreateDesktopShortcut.IsChecked)
            {
                Logger.WriteToLog("CreateDesktopShortcut false");
            }
            else
            {
                Logger.WriteToLog("CreateDesktopShortcut true");
            }
        }

        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLog("minimizing window");
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// In trial-extend mode the user must confirm exiting before the license is updated.
        /// Otherwise, or on Yes, a cancellation status of -2 is reported before the process exits
        /// with code 0.
        /// </summary>
        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLog("Closing Window");
            if (DrataTiaLiteGlobalVariables.bIsTrialExtend)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(this, string.Format("Your license is not yet updated. Are you sure you want to exit?", "Trial"), 
                    DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (MessageBoxResult.Yes != result)
                {
                    return;
                }
            }

            DrataTiaLiteUtil.UpdateStatusToPortal("DrataTia_Trial", -2, "User cancelled installation");
            System.Environment.Exit(0);
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Only logs the click; the selection itself is read in StartMediaDownload.
        /// </summary>
        private void PSpiceRadioClicked(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLog("PSpiceRadioClicked");
        }

        private void PCBRadioClicked(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLog("PCBRadioClicked");
        }

    }


    /// <summary>
    /// JavaScriptSerializer fills these properties from the service's JSON keys. code stays a
    /// string and is parsed into an integer in CheckforLicenseReadiness; license is stored only
    /// when the code is 0.
    /// </summary>
    class LicenseServiceResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        public string license { get; set; }
    }
}
