/*
 * Shows the installer's closing window for the trial product and performs the last setup steps
 * before the process ends. The constructor fills in the window text, records the encrypted license
 * hash, and either finishes on its own in automation mode or prepares the license file and
 * environment for a user to click Finish. Finish and Close both report an install status through
 * SendStatusToServer and then terminate the process. Settings computed earlier in the installer
 * arrive only through the shared static fields of DrataTiaLiteGlobalVariables, which must be
 * filled before this window is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace AlsaBex
{
    /// <summary>
    /// Interaction logic for InstallationFinishDlg.xaml
    /// </summary>
    public partial class InstallationFinishDlg : Window
    {

        public InstallationFinishDlg()
        {
                // The log entry is written before InitializeComponent, so it is recorded even if
                // loading the XAML fails.
                Logger.WriteToLog("Installation finish dialog launched");
                InitializeComponent();
                this.Title = DrataTiaLiteGlobalVariables.StatusBarText;
                this.WelcomeText.Text = DrataTiaLiteGlobalVariables.strWelcomeText;
                this.ReleaseText.Text = "17.2 Release";    
                // The product code GUID is looked up to get the installed product's display name;
                // an empty or null result leaves the title text from the XAML unchanged.
                string productDisplayName = DrataTiaLiteUtil.GetProductDisplayName("{2D444666-5875-4B28-9ED8-15F750802BF5}");
                if (!String.IsNullOrEmpty(productDisplayName))
                {
                        if (productDisplayName.IndexOf("Trial") >= 0)
                        {
                            // Only a trial extension that did not reinstall gets the "updated
                            // license" wording; a fresh install, or an extension done by
                            // reinstalling, gets the "installed" wording.
                            if (DrataTiaLiteGlobalVariables.bIsTrialExtend && DrataTiaLiteGlobalVariables.bTrialExtendWithReinstall == false)
                            {
                                this.TitleText.Text = "Congratulations! You have successfully updated license for DrataTia Trial. Click finish to exit installer.";
                            }
                            else
                            {
                                this.TitleText.Text = "Congratulations! You have successfully installed DrataTia Trial. Click finish to exit installer.";
                            }

                        }
                }
                this.FinishButton.Focus();
                this.MouseDown += Window_MouseDown;

                // Non-administrator installs get an extra notice giving the full path of
                // InstallConfig.exe under the installation folder.
                if (!DrataTiaLiteUtil.IsCurrentUserAdministrator())
                {
                    string pathToInstallConfigUtility = DrataTiaLiteGlobalVariables.InstallationFolder + "\\tools\\installutils\\InstallConfig.exe";
                    NonAdminUserPrivText.Text = string.Format("DrataTia Trial has been installed using an account that does not have administrator privileges. Run the Configure Install utility from the {0} location to access the DrataTia products installed.", pathToInstallConfigUtility);
                }

                // In automation mode the constructor never returns, because the call chain ends in
                // FinishInstallation, which calls Environment.Exit.
                if (DrataTiaLiteGlobalVariables.bIsAutomationMode)
                {
                    ProcessLaunchCaptureCommandLineArgument();
                }
                else
                {
                    // The license hash is recorded before the license response code is checked, so
                    // it is stored even when the license could not be set up.
                    SetRegForTemperDetection();
                    // A non-zero response code hides the launch checkbox and shows the error text
                    // instead, and the license file and environment setup are skipped.
                    if (DrataTiaLiteGlobalVariables.TrialLicenseResponseCode != 0)
                    {

                        LaunchDrataTiaLite.Visibility = System.Windows.Visibility.Hidden;
                        LicencnceError.Visibility = System.Windows.Visibility.Visible;

                    }
                    else
                    {
                        LaunchDrataTiaLite.IsChecked = true;
                        SetTemperAndLicFile();
                    }
                }
            
        }

        /// <summary>
        /// To see if a hash is already present in registry and then update the registry if necesaary (Temper detection logic specific to DrataTia Trial)
        /// </summary>
        private void SetRegForTemperDetection()
        {
            // Nothing is recorded when no encrypted hash was produced.
            if (! String.IsNullOrEmpty(DrataTiaLiteGlobalVariables.EncryptedLicenseHash))
            {
                // The key is opened writable; if it does not exist it is created.
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Cadence Design Systems, Inc.\\DrataTiaTrial", true);
                if (registryKey == null)
                {
                    registryKey = Registry.CurrentUser.CreateSubKey("Software\\Cadence Design Systems, Inc.\\DrataTiaTrial");
                }
                object dratatiaTrialCert = registryKey.GetValue("DrataTiaTrialCert", null);
                List<string> certstrList = new List<string>();
                if (dratatiaTrialCert != null)
                { 
                    // The value is read back as a string array, so the stored hashes form a
                    // multi-string list that grows by one entry on every run.
                    certstrList = new List<string>(dratatiaTrialCert as string[]);
                } 

                // The new hash is appended without checking for duplicates, so running the
                // installer twice with the same hash stores it twice.
                certstrList.Add(DrataTiaLiteGlobalVariables.EncryptedLicenseHash);
                // Passing a string array makes the registry value a multi-string value.
                registryKey.SetValue("DrataTiaTrialCert", certstrList.ToArray());
                registryKey.Close();
                registryKey = null;

                Logger.WriteToLog("Writing encrypted hash");
                if (!Directory.Exists(System.IO.Path.Combine(DrataTiaLiteGlobalVariables.InstallationFolder, "tools\\bin\\")))
                {
                    Directory.CreateDirectory(System.IO.Path.Combine(DrataTiaLiteGlobalVariables.InstallationFolder, "tools\\bin\\"));
                }
                // The same hash is also appended as one line to a file under tools\bin, whose
                // folder is created first if missing.
                File.AppendAllText(System.IO.Path.Combine(DrataTiaLiteGlobalVariables.InstallationFolder, "tools\\bin\\DrataTiaTrialCert"), DrataTiaLiteGlobalVariables.EncryptedLicenseHash + Environment.NewLine);
            }
        }

        /// <summary>
        /// To set the CDS_LIC_FILE and write License.dat for DrataTia trial
        /// </summary>
        private void SetTemperAndLicFile()
        {
            // License.dat is written only when a trial license string exists, but CDS_LIC_FILE is
            // still pointed at License.dat below either way.
            if (!String.IsNullOrEmpty(DrataTiaLiteGlobalVariables.TrialLicense))
            {
                Logger.WriteToLog("Writing License.dat file");
                File.WriteAllText(System.IO.Path.Combine(DrataTiaLiteGlobalVariables.InstallationFolder, "License.dat"), DrataTiaLiteGlobalVariables.TrialLicense);
            }

            string cdsListString = Environment.GetEnvironmentVariable("CDS_LIC_FILE", EnvironmentVariableTarget.User);
            string dratatiaTrialLic = System.IO.Path.Combine(DrataTiaLiteGlobalVariables.InstallationFolder, "License.dat");
            string finalCdsLicString = string.Empty;

            // If the user-level variable is absent it is set to the trial license path alone.
            if (cdsListString == null)
            {
                Logger.WriteToLog("setting CDS_LIC_FILE to " + dratatiaTrialLic);
                Environment.SetEnvironmentVariable("CDS_LIC_FILE", dratatiaTrialLic, EnvironmentVariableTarget.User);
            }
            else if (!cdsListString.Contains(dratatiaTrialLic))
            {
                // The trial license is put in front of any existing entries; for example, an
                // existing "C:\other.dat" becomes "<install folder>\License.dat;C:\other.dat". The
                // check is a substring test, so if the path already appears anywhere in the value,
                // nothing changes.
                finalCdsLicString = dratatiaTrialLic + ";" + cdsListString;
                Logger.WriteToLog("setting CDS_LIC_FILE to " + finalCdsLicString);
                Environment.SetEnvironmentVariable("CDS_LIC_FILE", finalCdsLicString, EnvironmentVariableTarget.User);
            }

            //Updating the CDS_LIC_FILE at Process level to avoid Capture to show licensing error if CDS_LIC_FILE is not set at user level.
            Logger.WriteToLog("setting CDS_LIC_FILE at Process level to  " + dratatiaTrialLic);
            // A change to the user-level variable does not reach this running process, so the
            // process copy is set as well; capture.exe, started later from this process, inherits
            // it.
            Environment.SetEnvironmentVariable("CDS_LIC_FILE", dratatiaTrialLic, EnvironmentVariableTarget.Process);
            // If the packages are installed at AllUserLevel (eg: By the administrator), then the value of the home directory is present at machine level, so need to pick this value up.
            Boolean bIsInstalledOnAllUserLevel = false;
            // HOME is copied into the process environment only when the install scope can be
            // determined, from the machine level for an all-users install and otherwise from the
            // user level.
            if (DrataTiaLiteUtil.CheckIfProductIsInstalledOnAllUserLevel("{2D444666-5875-4B28-9ED8-15F750802BF5}", ref bIsInstalledOnAllUserLevel))
            {
                string homeValue = null;
                if (bIsInstalledOnAllUserLevel)
                {
                    homeValue = Environment.GetEnvironmentVariable("HOME", EnvironmentVariableTarget.Machine);
                }
                else
                {
                    homeValue = Environment.GetEnvironmentVariable("HOME", EnvironmentVariableTarget.User);
                }
                // When HOME is not set at the chosen level, the process keeps whatever HOME it
                // already had.
                if (homeValue != null)
                {
                    Environment.SetEnvironmentVariable("HOME", homeValue, EnvironmentVariableTarget.Process);
                }
            }
        }

        /// <summary>
        /// To checkif the launch capture need to be ticked or not (based on commandline argument /launchcapture)
        /// </summary>
        private void ProcessLaunchCaptureCommandLineArgument()
        {
            // The check is a plain substring test on the whole parameter string.
            if (DrataTiaLiteGlobalVariables.strAutomationParameters.Contains("/launchcapture"))
            {
                Logger.WriteToLog("Launch Capture argument received through automation");
                LaunchDrataTiaLite.IsChecked = true;
            }
            else
            {
                Logger.WriteToLog("Launch Capture argument not received through automation");
                LaunchDrataTiaLite.IsChecked = false;
            }
            // Automation skips the Finish click and goes straight to reporting status and exiting.
            FinishInstallation();
        }

        #region UI related stuff

        /// <summary>
        /// To move the window along with MouseDown (mouse left)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts dragging, so other mouse buttons do not move the window.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// To launch the Installation help PDF
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://docs.vendor.example/files/Trial_Installation.pdf"));
            }
            catch (Exception) 
            { 
                //Do nothing, because of navigation popup shows up by default. exception show
                //be caught during flow testing.
            }
            finally
            {
                // Marking the event handled in finally stops the hyperlink's default navigation,
                // whether the browser launch succeeded or not.
                e.Handled = true;
            }
        }

        /// <summary>
        /// To launch the System requirements help PDF
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://docs.vendor.example/files/Trial_System_Requirements.pdf"));
            }
            catch (Exception) 
            { 
                //Do nothing, because of navigation popup shows up by default. exception show
                //be caught during flow testing.
            }
            finally
            {
                // Marking the event handled in finally stops the hyperlink's default navigation,
                // whether the browser launch succeeded or not.
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// Handling of click event of finish button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            FinishInstallation();
        } 

        /// <summary>
        /// To Finish the Installation (call send status to portal and if user has selected launch capture then launch capture and end the process)
        /// </summary>
        private void FinishInstallation()
        {
            // Status is reported before Capture is launched, so the report goes out even when the
            // launch fails.
            SendStatusToServer();
            if (LaunchDrataTiaLite.IsChecked == true)
            {
                String pathToCapture;
                Logger.WriteToLog("launching capture ");
                try
                {
                    pathToCapture = DrataTiaLiteGlobalVariables.InstallationFolder + "\\tools\\bin\\capture.exe";
                    // A launch failure is logged and shown in a message box; the box blocks until
                    // it is dismissed, and then the installer still exits with code 0.
                    Process.Start(pathToCapture, "");
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("DrataTia Capture cannot be launched. Some of the required files might be unreadable or missing. Try installing once again. In case the problem persists, contact your local Channel Partner." + ex.Message.ToString());
                    MessageBox.Show("DrataTia Capture cannot be launched. Some of the required files might be unreadable or missing. Try installing once again. In case the problem persists, contact your local Channel Partner.", DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            Logger.WriteToLog("Exiting Installer ");
            // Environment.Exit ends the process here, so the Shutdown call after it is not
            // reached.
            Environment.Exit(0);
            System.Windows.Application.Current.Shutdown(); 
        }

        /// <summary>
        /// To send the Installation status to portal
        /// </summary>
        private void SendStatusToServer()
        {
            // The license response code takes priority, and a non-zero code is sent as is;
            // otherwise the result depends on whether the product code GUID is installed, giving 0
            // for success or -1 for failure.
            if (DrataTiaLiteGlobalVariables.TrialLicenseResponseCode != 0)
            {
                DrataTiaLiteUtil.UpdateStatusToPortal("DrataTia_Trial", DrataTiaLiteGlobalVariables.TrialLicenseResponseCode, "License file not configured");
            }
            else if (DrataTiaLiteUtil.CheckIfProductIsInstalled("{2D444666-5875-4B28-9ED8-15F750802BF5}"))
            {
                DrataTiaLiteUtil.UpdateStatusToPortal("DrataTia_Trial", 0, "Installation Success");
            }
            else
            {
                DrataTiaLiteUtil.UpdateStatusToPortal("DrataTia_Trial", -1, "Installation failed");
            }            
        }

        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            // Closing the window reports status just as Finish does, but never launches Capture,
            // whatever the checkbox says.
            SendStatusToServer();
            Environment.Exit(0);
            System.Windows.Application.Current.Shutdown();
        }
    }
}
