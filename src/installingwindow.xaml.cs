/*
 * Drives a setup run or a trial-license update behind a progress window. The constructor picks a
 * mode by checking whether the product code is already installed, then starts a progress timer
 * (its tick interval and handler depend on the mode) and a timer that cycles product images. On
 * load, an install case runs setup.exe hidden on a background thread and waits for it. When setup
 * exits without a cancel, the completion event moves work to the dispatcher, which either polls
 * the shared TrialLicenseFetchingCount until it reaches 15 or opens the finish dialog. Cancelling
 * kills setup, then a background thread deletes installed files, imports a registry file and exits
 * the process.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Navigation;

namespace AlsaBex
{
    /// <summary>
    /// Interaction logic for InstallingWindow.xaml
    /// </summary>
    public delegate void onInstallationCompleted();

    public partial class InstallingWindow : Window
    {
        private const int AVERAGE_INSTALLATION_TIME = 360;
        public String strFileContent;
        /// <summary>
        /// Raised by LaunchInstallerForDrataTiaLite after setup exits; the constructor subscribes
        /// FinishedInstallationForDrataTiaLite, and the same null check there decides whether the
        /// installer thread waits on the process.
        /// </summary>
        private event onInstallationCompleted InstallationCompleteEvnt;

        object _lockObject = new object();
        DispatcherTimer productGraphicsTimer;
        DispatcherTimer InstallationProgressStatusTimer;
        /// <summary>
        /// Subfolders of InstallationFolder that DeleteInstallationDir removes when the user
        /// cancels.
        /// </summary>
        static string[] UninstallFolderNames = new string[] {  "bin",
                "doc",
                "data",
                "Licensing",
                "OpenAccess",
                "server",
                "share",
                "tcltk",
                "tools",
        };

        /// <summary>
        /// Files in the root of InstallationFolder that DeleteInstallationDir removes when the user
        /// cancels.
        /// </summary>
        static string[] UninstallFileNames = new string[]{
                "compnts.dat",
                "Default.ico",
                "README_CCR.txt",
                "zia05452",
                "License.dat",
        };

        /// <summary>
        /// Assigned on the installer thread and read on the UI thread by CancelInstallation, which
        /// kills it.
        /// </summary>
        private System.Diagnostics.Process InstallationProcess;
        /// <summary>
        /// Set before the kill, because the installer thread's WaitForExit also returns for a
        /// killed process and must then skip the completion event.
        /// </summary>
        private bool bProcessKilled = false;
        /// <summary>
        /// FRESH, MODIFY and LICENSE are used as seconds per progress tick; MAX is the progress
        /// bar's upper value.
        /// </summary>
        private enum ProgressChangeTimer
        {
            PROGRESS_STATUS_CHANGE_TIMER_FRESH = 4,
            PROGRESS_STATUS_CHANGE_TIMER_MODIFY = 1,
            PROGRESS_STATUS_CHANGE_TIMER_LICENSE = 9,
            PROGRESS_STATUS_CHANGE_TIMER_MAX = 100,
        };

        int InstallationProgressStatus = 0;
        /// <summary>
        /// Added to the bar on each tick and not reassigned here, so the tick interval alone sets
        /// the speed: a fresh install at 4 s per tick reaches 90 after 90 ticks, or 360 s.
        /// </summary>
        int progressChangeState = (int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_MODIFY;
        public InstallingWindow()
        {
            InitializeComponent();

            this.Title = DrataTiaLiteGlobalVariables.StatusBarText;
            // Trial extend without reinstall is the license-only case: no setup is run and only
            // the license text and timer apply.
            if (DrataTiaLiteGlobalVariables.bIsTrialExtend && !DrataTiaLiteGlobalVariables.bTrialExtendWithReinstall)
            {
                this.TitleText.Text = "Please wait while we update License...this may take a few minutes";
            }
            else
            {
                this.TitleText.Text = "Installing the software...";
            }
            this.WelcomeText.Text = DrataTiaLiteGlobalVariables.strWelcomeText;
            ReleaseText.Text = "17.2 Release";

            // An installed product code means modify mode: cancel and close are disabled, and the
            // repair flag is set for later code.
            if (DrataTiaLiteUtil.CheckIfProductIsInstalled("{2D444666-5875-4B28-9ED8-15F750802BF5}"))
            {
                DisableCloseAndCancelBtn();
                if (DrataTiaLiteGlobalVariables.bIsTrialExtend && !DrataTiaLiteGlobalVariables.bTrialExtendWithReinstall)
                {
                    // Shows the next attempt number, count + 1, while the license tick handler
                    // shows the raw count.
                    ProgressStatusText.Content = "Updating license attempt " + (DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount + 1) + "/15";
                    InitializeInstallationprogressStatus((int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_LICENSE);
                }
                else
                {
                    InitializeInstallationprogressStatus((int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_MODIFY);
                }
                DrataTiaLiteGlobalVariables.bInstallerLaunchInRepairMode = true;
                Logger.WriteToLog("Installer launched in modify mode");
            }
            else
            {
                // Fresh mode keeps cancel enabled and gives the button its active image and black
                // text.
                Uri uri = new Uri("Resources/Button_Image.png", UriKind.Relative);
                StreamResourceInfo resourceInfo = Application.GetResourceStream(uri);
                BitmapFrame frame = BitmapFrame.Create(resourceInfo.Stream);
                ImageBrush brush = new System.Windows.Media.ImageBrush();
                brush.ImageSource = frame;

                InstallationCancelBtn.Background = brush;
                InstallationCancelBtn.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                if (DrataTiaLiteGlobalVariables.bIsTrialExtend)
                {
                    InitializeInstallationprogressStatus((int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_LICENSE);
                }
                else
                {
                    InitializeInstallationprogressStatus((int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_FRESH);
                }
                Logger.WriteToLog("Installer launched in Fresh installation mode");
            }
            DrataTiaLiteUtil.InitializeProductGraphicsImage();

            productGraphicsTimer = new DispatcherTimer();
            productGraphicsTimer.Tick += new EventHandler(ChangeProductGraphics);
            productGraphicsTimer.Interval = new TimeSpan(0, 0, DrataTiaLiteGlobalVariables.ProductGraphicsTimer);
            productGraphicsTimer.Start();

            // Post-increment shows the current image and advances the index, so the first tick
            // shows the next one.
            this.Product_Graphics.Source = DrataTiaLiteGlobalVariables.productGraphics[DrataTiaLiteGlobalVariables.ProductGraphicsIndex++];

            InstallationCompleteEvnt += new onInstallationCompleted(FinishedInstallationForDrataTiaLite);
            this.MouseDown += new MouseButtonEventHandler(Window_MouseDown);
        }
        /// <summary>
        /// nTimer is the tick interval in seconds. The tick handler is the license updater in the
        /// license-only case and the install updater otherwise.
        /// </summary>
        void InitializeInstallationprogressStatus(int nTimer)
        {
            InstallationProgressStatusTimer = new DispatcherTimer();
            
            if (DrataTiaLiteGlobalVariables.bIsTrialExtend && !DrataTiaLiteGlobalVariables.bTrialExtendWithReinstall)
            {
                InstallationProgressStatusTimer.Tick += new EventHandler(UpdateLicenseStatusProgress);
            }
            else
            {
                InstallationProgressStatusTimer.Tick += new EventHandler(UpdateInstallationStatusProgress);
            }

            InstallationProgressStatusTimer.Interval = new TimeSpan(0, 0, nTimer);
            InstallationProgressStatusTimer.Start();
        }

        /// <summary>
        /// Each tick shows the fetch count and adds one to the bar, stopping at 100. Once the
        /// shared count equals 15, it shows the result, pauses 2 s, stops the timer, opens the
        /// finish dialog and closes this window.
        /// </summary>
        private void UpdateLicenseStatusProgress(object sender, EventArgs e)
        {
            if (DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount != 15)
            {
                ProgressStatusText.Content = "Updating license attempt " + DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount + "/15";
            }

             //progress bar value range is 0 to 100
            if (InstallationProgressStatus < (int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_MAX)
            {
                InstallationProgressStatus += progressChangeState;
                InstallationpbStatus.Value = InstallationProgressStatus;
            }

            //If license fetching is succesful/ fails , finish the installation
            if (DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount == 15)
            {
                ProgressStatusText.Content = "License Updated";
                InstallationProgressStatus = (int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_MAX;
                Thread.Sleep(2000);
                InstallationProgressStatusTimer.Stop();
                InstallationFinishDlg installationFinishDlg = new InstallationFinishDlg();
                installationFinishDlg.Show();
                this.Close();
            }
        }
        /// <summary>
        /// The bar climbs one step per tick but stops at 98, because only the completion path sets
        /// 100. At 90 the interval becomes 100 s, so the last 8 steps take about 800 s instead of a
        /// few seconds each.
        /// </summary>
        private void UpdateInstallationStatusProgress(object sender, EventArgs e)
        {
            if (InstallationProgressStatus < ((int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_MAX - 2))
            {
                InstallationProgressStatus += progressChangeState; //progress bar value range is 0 to 100
            }

            Logger.WriteToLog("Installation Progress Status " + InstallationProgressStatus);
            // Values above 98 are never pushed to the bar here, so it never shows 100 before
            // completion.
            if (InstallationProgressStatus <= (int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_MAX - 2)
            {
                InstallationpbStatus.Value = InstallationProgressStatus;
            }

            if (InstallationProgressStatus == (int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_MAX - 10)
            {
                // Runs once, on the tick that lands exactly on 90, since later ticks move past
                // that value.
                InstallationProgressStatusTimer.Interval = new TimeSpan(0, 0, 100);
            }

            // Stays true on every tick after 98 is reached, so the label is simply rewritten with
            // the same text.
            if (InstallationProgressStatus == (int)ProgressChangeTimer.PROGRESS_STATUS_CHANGE_TIMER_MAX - 2)
            {
                ProgressStatusText.Content = "Configuring Installation...";
            }
        }
        /// <summary>
        /// Lets the user move the window by holding the left button anywhere on it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }


        /// <summary>
        /// Wraps the index to 0 once it reaches ProductGraphicsIndexMax, then shows that image and
        /// advances, giving an endless cycle.
        /// </summary>
        private void ChangeProductGraphics(object sender, EventArgs e)
        {
            if (DrataTiaLiteGlobalVariables.ProductGraphicsIndex >= DrataTiaLiteGlobalVariables.ProductGraphicsIndexMax)
            {
                DrataTiaLiteGlobalVariables.ProductGraphicsIndex = 0;
            }
            this.Product_Graphics.Source = DrataTiaLiteGlobalVariables.productGraphics[DrataTiaLiteGlobalVariables.ProductGraphicsIndex++];
        }

        /// <summary>
        /// Called on the installer thread, so UI work is invoked on the dispatcher. A count below
        /// 15 means the license is not settled yet, so a separate thread waits for it. Otherwise
        /// the finish dialog opens straight away.
        /// </summary>
        void FinishedInstallationForDrataTiaLite()
        {
            Logger.WriteToLog("Finishing Installation ");
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.InstallationpbStatus.Value = 100;
                ProgressStatusText.Content = "Generating License.Please Wait...";
                if (DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount < 15)
                {
                    Logger.WriteToLog("TrialLicenseFetchingCount " + DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount);
                    Thread licenseThread = new Thread(CheckForLicense);
                    licenseThread.Start();
                }
                else
                {
                    LaunchInstallerFinishDlg();
                }
            }));
        }

        /// <summary>
        /// Each UI step goes through Dispatcher.Invoke, so it can be called from the UI thread or
        /// the polling thread. Both timers stop before the 2 s pause so nothing else moves the bar,
        /// and then the finish dialog opens and this window closes.
        /// </summary>
        void LaunchInstallerFinishDlg()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.InstallationpbStatus.Value = 100;
                ProgressStatusText.Content = "Finishing Installation...";
                this.InstallationProgressStatusTimer.Stop();
                this.productGraphicsTimer.Stop();
            }));

            Thread.Sleep(2000);
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                InstallationFinishDlg installationFinishDlg = new InstallationFinishDlg();
                installationFinishDlg.Show();
                this.Close();
            }));
        }

        /// <summary>
        /// Only reads the shared counter and checks it every 60 s, so finishing can trail the
        /// counter reaching 15 by up to a minute.
        /// </summary>
        void CheckForLicense()
        {
            while (DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount < 15)
            {
                Logger.WriteToLog("TrialLicenseFetchingCount " + DrataTiaLiteGlobalVariables.TrialLicenseFetchingCount);
                Thread.Sleep(60000);
            }
            LaunchInstallerFinishDlg();
        }


        private void InstallationCancelBtnClickCB(object sender, RoutedEventArgs e)
        {
            CancelInstallation();
        }

        /// <summary>
        /// Answering No returns with nothing changed. After Yes, the steps run in order: the
        /// progress timer stops, the buttons are disabled, the flag is set before the kill, and
        /// WaitForExit lets setup end before deletion begins.
        /// </summary>
        private void CancelInstallation()
        {
            if (MessageBox.Show(this, string.Format("Are you sure you want to stop the Contoso DrataTia {0} 17.2 installation?",
                "Trial"),
                DrataTiaLiteGlobalVariables.MessageBoxTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            ProgressStatusText.Content = "cancelling Installation...";
            InstallationProgressStatusTimer.Stop();

            DisableCloseAndCancelBtn();

            Logger.WriteToLog("cancelling installation");
            bProcessKilled = true;
            if (InstallationProcess != null && !InstallationProcess.HasExited)
            {
                InstallationProcess.Kill();
                InstallationProcess.WaitForExit();
            }

            // Deletion and exit run off the UI thread, so the status text stays visible meanwhile.
            Thread systemThread = new System.Threading.Thread(DeleteInstalledFiles);
            systemThread.Start();

            // Reports to the portal only when the product code is not installed, that is, when a
            // fresh install was cancelled.
            if (!DrataTiaLiteUtil.CheckIfProductIsInstalled("{2D444666-5875-4B28-9ED8-15F750802BF5}"))
            {
                DrataTiaLiteUtil.UpdateStatusToPortal("DrataTia_Trial", -2, "User cancelled installation");
            }
        }

        /// <summary>
        /// Order: the installation folder, then the setup data folder, then the registry import,
        /// then exit code 0, which ends the process.
        /// </summary>
        void DeleteInstalledFiles()
        {
            DeleteInstallationDir();
            DeleteTempFolder();
            CopyRegFile();
            System.Environment.Exit(0);
            System.Windows.Application.Current.Shutdown();

        }

        /// <summary>
        /// Writes the embedded UninstallLite.reg text to the roaming AppData folder and runs
        /// regedit with /s so it is imported silently; the import is not awaited before the process
        /// exits.
        /// </summary>
        void CopyRegFile()
        {
            Logger.WriteToLog("Clearing Registry settings ");
            strFileContent = DrataTiaLiteUtil.GetFileContent("AlsaBex.Resources.UninstallLite.reg");
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            System.IO.File.WriteAllText(Path.Combine(appDataFolder, "UninstallLite.reg"), strFileContent);
            System.Diagnostics.Process.Start
                ("regedit.exe", "/s \"" + Path.Combine(appDataFolder, "UninstallLite.reg") + "\"");
        }

        /// <summary>
        /// Builds the path from the 32-bit Program Files folder, the folder named in
        /// InstShieldInstallInfo, and the product code.
        /// </summary>
        void DeleteTempFolder()
        {
            string InstShieldInstallInfo = "InstallShield Installation Information";
            string ProductGUID = "{2D444666-5875-4B28-9ED8-15F750802BF5}";
            string PProgramFilesFolder = DrataTiaLiteUtil.ProgramFilesx86();
            PProgramFilesFolder = Path.Combine(PProgramFilesFolder, InstShieldInstallInfo + "\\" + ProductGUID);
            Logger.WriteToLog("deleting contents from Temp directory " + PProgramFilesFolder);
            DrataTiaLiteUtil.DeleteDirectory(PProgramFilesFolder, true);
        }

        /// <summary>
        /// Joins each listed folder and file name to InstallationFolder with a backslash; anything
        /// else in that folder is left in place.
        /// </summary>
        void DeleteInstallationDir()
        {
            Logger.WriteToLog("deleting contents from installation directory " + DrataTiaLiteGlobalVariables.InstallationFolder);
            for (int i = 0; i < UninstallFolderNames.Length; i++)
            {
                DrataTiaLiteUtil.DeleteDirectory(DrataTiaLiteGlobalVariables.InstallationFolder + "\\" + UninstallFolderNames[i], true);
            }
            for (int i = 0; i < UninstallFileNames.Length; i++)
            {
                DrataTiaLiteUtil.DeleteFile(DrataTiaLiteGlobalVariables.InstallationFolder + "\\" + UninstallFileNames[i]);
            }
        }


        /// <summary>
        /// Runs on the installer thread started by Window_Loaded. Example: InstallationFolder C:\X
        /// gives -TARGETDIR="C:\X", and -SHORTCUT is appended only when a desktop shortcut was
        /// chosen.
        /// </summary>
        void LaunchInstallerForDrataTiaLite()
        {
            string launchArguments;
            if (DrataTiaLiteGlobalVariables.CreateDesktopShortcut)
            {
                launchArguments = "/hide_progress /hide_splash " + "-TARGETDIR=\"" + DrataTiaLiteGlobalVariables.InstallationFolder + "\"" + " -HOME=\"" + DrataTiaLiteGlobalVariables.HomeDirFolder + "\"" + " -SHORTCUT";
            }
            else
            {
                launchArguments = "/hide_progress /hide_splash " + "-TARGETDIR=\"" + DrataTiaLiteGlobalVariables.InstallationFolder + "\"" + " -HOME=\"" + DrataTiaLiteGlobalVariables.HomeDirFolder + "\"";
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.Arguments = launchArguments;
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = true;
            // Concatenated without separators, so strTempDownloadFolder and SetupExePath must each
            // end with a backslash.
            startInfo.FileName = DrataTiaLiteGlobalVariables.strTempDownloadFolder + DrataTiaLiteGlobalVariables.SetupExePath + "setup.exe";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                InstallationProcess = System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Installer process return exception" + ex.Message);
                MessageBox.Show(ex.Message);
                System.Environment.Exit(0);
                System.Windows.Application.Current.Shutdown();
            }
            if (InstallationCompleteEvnt != null)
            {
                // Blocks this background thread, not the UI, until setup exits or is killed by a
                // cancel.
                InstallationProcess.WaitForExit();
            }
            if (InstallationCompleteEvnt != null && !bProcessKilled)
            {
                InstallationCompleteEvnt();
            }
        }


        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// The close button routes to cancel, so the window cannot be closed without confirming.
        /// </summary>
        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            CancelInstallation();
        }

        /// <summary>
        /// Opens the help document through the shell. Start failures are ignored, and Handled is
        /// set so the hyperlink itself does not navigate.
        /// </summary>
        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://downloads.contoso.example/Trial_Installation.pdf");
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
        /// Same pattern as the help link, for the system requirements document.
        /// </summary>
        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://downloads.contoso.example/Trial_System_Requirements.pdf");
            }
            catch (Exception)
            {
            }
            finally
            {
                e.Handled = true;
            }
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup runs only when both flags match: trial extend with reinstall, or a plain
            // install with neither flag set. The license-only case relies on the license tick
            // instead.
            if ((DrataTiaLiteGlobalVariables.bIsTrialExtend && DrataTiaLiteGlobalVariables.bTrialExtendWithReinstall) ||
                (!DrataTiaLiteGlobalVariables.bIsTrialExtend && !DrataTiaLiteGlobalVariables.bTrialExtendWithReinstall))
            {
                Thread installerThread = new System.Threading.Thread(LaunchInstallerForDrataTiaLite);
                installerThread.Start();
            }
        }

        /// <summary>
        /// Used both in modify mode and after a confirmed cancel: it disables both buttons and
        /// gives cancel the disabled image with gray text.
        /// </summary>
        private void DisableCloseAndCancelBtn()
        {
            this.CloseButton.IsEnabled = false;
            this.InstallationCancelBtn.IsEnabled = false;

            Uri uri = new Uri("Resources/Button_disable.png", UriKind.Relative);
            StreamResourceInfo resourceInfo = Application.GetResourceStream(uri);
            BitmapFrame frame = BitmapFrame.Create(resourceInfo.Stream);
            ImageBrush brush = new System.Windows.Media.ImageBrush();
            brush.ImageSource = frame;

            InstallationCancelBtn.Background = brush;
            InstallationCancelBtn.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Gray);
        }
    }
}
