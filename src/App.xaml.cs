/*
 * Runs the installer's startup checks in order and then opens the sign-in window. OnStartup
 * registers a crash handler, claims a machine-wide named mutex so only one installer runs, and
 * ends the process when the executable's folder is not writable, when the user declines to
 * continue on a virtual machine or remote session, or when a product whose display name matches
 * exactly is already installed. It then records the server choice and automation mode in shared
 * global settings, writes the embedded DLL beside the executable, and shows AuthWindow. Any
 * unhandled exception is logged and ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Threading;


namespace AlsaBex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        /// <summary>
        /// With initiallyOwned true, the process that creates the mutex owns it at once; a second
        /// process that opens the same name gets no ownership, so its later zero-timeout WaitOne
        /// fails.
        /// </summary>
        private static Mutex singleton = new Mutex(true, "LorvaLiaInstallWrapper");

        /// <summary>
        /// This function is called when the application is launched.
        /// It will show the authwindow and upon login it will launch the application mode selection page.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered before any other step so that failures in the checks below are also
            // logged and end the process.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            DrataTiaLiteGlobalVariables.MessageBoxTitle = "DrataTia Trial";
            DrataTiaLiteGlobalVariables.StatusBarText =
                string.Format("Examplesoft DrataTia {0}", "Trial");

            Logger.WriteToLog("DrataTia Trial Installer Version is : " + Assembly.GetExecutingAssembly().GetName().Version);
            // Returns true in the first instance, which already owns the mutex, and returns false
            // at once in any other instance while the first still holds it.
            if (!singleton.WaitOne(TimeSpan.Zero, true))
            {
                MessageBox.Show("Another instance of this installation is in progress. Close or complete that instance, and then launch the installer.", DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Environment.Exit(0);
            }

            // Needs write access to the executable's folder because mfp.dll is later extracted to it.
            if (!DrataTiaLiteUtil.CheckIfUserHasWritePermissions(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
            {
                // Environment.Exit ends the process at once, so none of the later startup steps
                // run.
                MessageBox.Show("User does not have write permissions to the folder" + Environment.NewLine +
                                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Environment.NewLine +
                                "Either provide write permissions to this folder or run this executable from a location for which the user has write permissions.",
                                DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(0);
            }

            // Because of the else-if, the remote-session check runs only when no virtual machine
            // is found, so at most one of the two identical prompts appears; answering Yes lets
            // startup continue.
            if (DrataTiaLiteUtil.IsVirtualMachine())
            {
                Logger.WriteToLog("Virtual Machine detected. Installation can not be proceeded");

                MessageBoxResult VMdelete = MessageBox.Show("WARNING: You are either installing DrataTia Trial on a virtual machine or using remote desktop service to perform installation. DrataTia Trial is not designed to work on terminal server-based remote desktops. Do you want to continue?",
                                                            DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (VMdelete == MessageBoxResult.No)
                {
                    System.Windows.Application.Current.Shutdown();
                    Environment.Exit(0);
                }
            }
            else if (System.Windows.Forms.SystemInformation.TerminalServerSession)
            {
                Logger.WriteToLog("Remote desktop detected. Installation can not be proceeded");

                MessageBoxResult Remotedesk = MessageBox.Show("WARNING: You are either installing DrataTia Trial on a virtual machine or using remote desktop service to perform installation. DrataTia Trial is not designed to work on terminal server-based remote desktops. Do you want to continue?",
                                                              DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (Remotedesk == MessageBoxResult.No)
                {
                    System.Windows.Application.Current.Shutdown();
                    Environment.Exit(0);
                }
            }

            // Blocks only when the installed product's display name compares equal to the text
            // below, since CompareTo returns 0 only then; an installed product with any other
            // display name lets startup continue.
            if (DrataTiaLiteUtil.CheckIfProductIsInstalled("{2D444666-5875-4B28-9ED8-15F750802BF5}"))
            {
                var displayName = DrataTiaLiteUtil.GetProductDisplayName("{2D444666-5875-4B28-9ED8-15F750802BF5}");
                int value = displayName.CompareTo("Cadence DrataTia and Allegro (Incl ADW) 17.2");
                if (value == 0)
                {
                    Logger.WriteToLog("User already has licensed version installed on the machine.");
                    MessageBox.Show("DrataTia Trial cannot be installed on this system because it already has the latest version installed. DrataTia Trial can only be installed on systems without any existing DrataTia 17.2 installation.",
                        DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                    System.Windows.Application.Current.Shutdown();
                }
            }

            var strDevServer = Environment.GetEnvironmentVariable("Cad_Dwm_Dev_Srvr");
            var strRegServer = Environment.GetEnvironmentVariable("Cad_Dwm_Regr_Srvr");

            // The development server takes precedence: when both variables are set, only
            // bUseDevServer becomes true, and an empty value counts as unset.
            if (!String.IsNullOrEmpty(strDevServer))
            {
                DrataTiaLiteGlobalVariables.bUseDevServer = true;
            }
            else if (!String.IsNullOrEmpty(strRegServer))
            {
                DrataTiaLiteGlobalVariables.bUseRegressionServer = true;
            }

            //Validate args parameter for /auto 
            foreach (var item in e.Args)
            {
                // Arguments are appended with no separator, so "/auto" is found anywhere in the
                // joined text, even across two arguments; for the args "-q" and "/auto" the
                // appended text "-q/auto" gives IndexOf 2, which turns on automation mode.
                DrataTiaLiteGlobalVariables.strAutomationParameters += item;
            }
            if (DrataTiaLiteGlobalVariables.strAutomationParameters != null && DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf("/auto") >= 0)
            {
                Logger.WriteToLog("Lite Installer launched in automation mode");
                DrataTiaLiteGlobalVariables.bIsAutomationMode = true;
            }
            if (e.Args.Length == 0)
            {
                Logger.WriteToLog("Lite Installer launched with no command line parameters");
            }

            // Extracted beside the executable, where the DLL is loaded from. An existing file is
            // overwritten.
            ResourceExtractor.ExtractResourceToFile("AlsaBex.Resources.mfp.dll", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "mfp.dll"));

            DrataTiaLiteGlobalVariables.strWelcomeText = string.Format("Welcome to DrataTia Trial Installer");
            // Show is not modal, so OnStartup returns right after it; an exception from Show is
            // only logged and does not stop startup.
            AuthWindow authWindow = new AuthWindow();
            try
            {
                authWindow.Show();
            }
            catch (Exception Ex)
            {
                Logger.WriteToLog("Licence page not shown as it can be accept by command line " + Ex.Message.ToString());
            }
        }

        /// <summary>
        /// Catches Any unhandled exceptions in install wizard
        /// and write it to the log file before exiting the application 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            object ex = e.ExceptionObject as Exception;
            // Logs the message and stack trace, tells the user to retry, then exits with code 1,
            // unlike the 0 used by the deliberate exits in OnStartup.
            Logger.WriteToLog("An exception occured which is causing the program to close.");
            var exp = e.ExceptionObject as Exception;
            Logger.WriteToLog("Details of exception are : " + exp.Message);
            Logger.WriteToLog("Stack Trace for the exception is " + exp.StackTrace);
            MessageBox.Show("An error occured and DrataTia Trial Installation needs to close.\nTry again. In case the problem persists, contact your local Examplesoft Channel Partner.", DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            Environment.Exit(1);
        }
    }
}
