/*
 * Holds the installer's fixed text as compile-time string constants. These cover user-facing
 * messages and dialog titles, file and folder names, relative paths, command-line switch names and
 * a registry subkey. Most values come in Lite and Trial pairs. Several messages carry
 * composite-format placeholders that a caller must fill with String.Format before use. Every
 * member is const, so its value is copied into each use when compiled, and a change takes effect
 * only once the reading code is rebuilt.
 */
#region Using Directives
using System;
using System.Linq;

#endregion Using Directives

namespace AlsaBex
{
   internal class Constants
    {
       #region Constant strings

       /// <summary>
       /// The three edition-conflict messages contain no placeholders, so they need no formatting.
       /// </summary>
       public const String LITE_INSTALL_ON_FULL = "Fabrikam DrataTia PCB/PSpice Designer Lite 17.2 cannot be installed on this system because it already has Fabrikam DrataTia and Allegro (Incl ADW) 17.2 installed. You can install this version only on a system where there is no existing DrataTia 17.2 installation.";
       public const String TRIAL_INSTALL_ON_FULL = "DrataTia Trial cannot be installed on this system because it already has the latest version installed. DrataTia Trial can only be installed on systems without any existing DrataTia 17.2 installation.";
       public const String LITE_INSTALL_ON_TRIAL = "Fabrikam DrataTia PCB/PSpice Designer Lite 17.2 cannot be installed on this system because it already has DrataTia Trial installed. You can install this version only on a system where there is no existing DrataTia 17.2 installation.";

       /// <summary>
       /// Bare file names with no folder part, so they must be combined with a directory before
       /// they point anywhere specific.
       /// </summary>
       public const String LITE_LOG_FILE_NAME = "cdsDratatiaLiteInstalllog.txt";
       public const String TRIAL_LOG_FILE_NAME = "cdsLorvaLiaInstalllog.txt";
       /// <summary>
       /// Media type and status tags are upper-case literals, so an ordinal comparison would not
       /// match a value written as, for example, Base.
       /// </summary>
       public const String MEDIA_TYPE_BASE = "BASE";
       public const String MEDIA_TYPE_HOTFIX = "HOTFIX";
       public const String MEDIA_STATUS_END_OF_LIFE = "EOL";

       /// <summary>
       /// Relative folders ending in a backslash, so a file name can be appended directly; they
       /// have no drive or root, so they must first be joined onto a base folder.
       /// </summary>
       public const String TRIAL_LOCAL_REP_DEFAULT_PATH = @"Fabrikam\LorvaLiaInstall\";
       public const string LITE_LOCAL_REP_DEFAULT_PATH = @"Fabrikam\DratatiaLiteInstall\";
       public const String DETAILS_INFO_FILENAME = @"Release_Notes.pdf";
       public const String MESSAGEBOX_LITE_TITLE = "DrataTia Lite installer";
       public const String MESSAGEBOX_TRIAL_TITLE = "DrataTia Trial";
       /// <summary>
       /// The GUID text includes its braces, so it only equals other text written in the same
       /// braced form.
       /// </summary>
       public const String DRATATIA_LITE_GUID = @"{2D444666-5875-4B28-9ED8-15F750802BF5}";
       public const String PSP_LITE_DISPLAY_NAME = @"Fabrikam DrataTia PSpice Designer Lite 17.2";
       public const String PCB_LITE_DISPLAY_NAME = @"Fabrikam DrataTia PCB Designer Lite 17.2";
       public const String DRATATIA_FULL_DISPLAY_NAME = @"Fabrikam DrataTia and Allegro (Incl ADW) 17.2";
       public const String DRATATIA_TRIAL_DISPLAY_NAME = @"Fabrikam DrataTia Trial 17.2";
       /// <summary>
       /// These begin with a backslash and have no root, so they are concatenated onto a folder
       /// written without a trailing separator; D:\downloads plus this value gives
       /// D:\downloads\dratatia, whereas D:\downloads\ would produce a doubled backslash.
       /// </summary>
       public const string DRATATIA_TO_APPEND_TO_DOWNLOAD_LOCATION = @"\dratatia";
       public const String LITE_SETUP_EXE_PATH = @"\SPB172\SPB 17.2\DRATATIA\BASE\setup.exe";
       public const String TRIAL_SETUP_EXE_PATH = @"\id_trial\test\SPB1720P1\DRATATIA\VERSION1\setup.exe";
       /// <summary>
       /// {0} completes the product name and {1} takes the bare number of megabytes, because the
       /// text itself already supplies MB.
       /// </summary>
       public const String NOT_ENOUGH_SPACE_AVAILABLE_INSTALLATION_DIR = @"There is insufficient disk space for installing Fabrikam DrataTia {0} in the location you have specified. Select another location that has at least {1}MB available.";
       public const String NOT_ENOUGH_SPACE_AVAILABLE_TITLE_MSGBOX_TITLE = "Memory Space";
       /// <summary>
       /// Both default locations start with a colon and no drive letter, so a caller must prefix
       /// one; prefixing C gives a path rooted at C:\.
       /// </summary>
       public const String DEFAULT_LOCATION_FOR_INSTALLATION = @":\Fabrikam\SPB_17.2";
       public const String DEFAULT_LOCATION_FOR_HOME_DIR = @":\SPB_Data";
       /// <summary>
       /// {0} is the folder from which the configure utility is to be run.
       /// </summary>
       public const String NON_ADMIN_USER = "DrataTia Trial has been installed using an account that does not have administrator privileges. Run the Configure Install utility from the {0} location to access the DrataTia products installed.";
       public const String CAN_NOT_LAUNCH_CAPTURE = "DrataTia Capture cannot be launched. Some of the required files might be unreadable or missing. Try installing once again. In case the problem persists, contact your local Fabrikam Channel Partner.";
       /// <summary>
       /// {0} sits between the product name and a fixed version, so it takes a single edition word.
       /// </summary>
       public const String CANCEL_DOWNLOADING_AND_EXIT = "Are you sure you want to cancel the Fabrikam DrataTia {0} 17.2 installer download?";
       
       /// <summary>
       /// Relative resource paths using forward slashes; nothing here roots them.
       /// </summary>
       public const String DISABLE_BUTTON_IMAGE = "Resources/Button_disable.png";
       public const String NORMAL_BUTTON_IMAGE = "Resources/Button_Image.png";

       /// <summary>
       /// Switch names are lower case with a leading slash; the literals carry only this one form.
       /// </summary>
       public const String AUTOMATION_ARGUMENT = @"/auto";
       public const String AUTOMATION_ACCEPTLICENCE_ARGUMENT = @"/acceptlicense";
       public const String AUTOMATION_DESKTOP_SHORTCUT_ARGUMENT = @"/desktopshortcut";
       public const String AUTOMATION_INSTALLATION_DIR_ARGUMENT = @"/installationdir";
       public const String AUTOMATION_HOME_DIR_ARGUMENT = @"/homedir";
       public const String AUTOMATION_LAUNCH_CAPTURE_ARGUMENT = @"/launchcapture";
       public const String AUTOMATION_PCB_ARGUMENT = @"/pcb";
       public const String AUTOMATION_USERNAME_ARGUMENT = @"/username";
       public const String AUTOMATION_PASSWORD_ARGUMENT = @"/password";
       
       public const String USER_NAME_CAN_NOT_BE_BLANK = "User Name can not be blank";
       public const String PASSWORD_CAN_NOT_BE_BLANK = "Password can not be blank";

       /// <summary>
       /// Dialog header texts come in Lite and Trial variants, plus licence-update variants for a
       /// run that updates the trial licence instead of installing.
       /// </summary>
       public const String LICENCE_DLG_TITLE = "License Agreement";
       public const String MAIN_WINDOW_DLG_TITLE_LITE = @"This wizard will install DrataTia Lite product to your desktop.";
       public const String MAIN_WINDOW_DLG_TITLE_TRIAL = @"This wizard will install DrataTia Trial product to your desktop.";       
       public const String DOWNLOADING_DLG_TITLE = @"This installation is an automated process and will take several minutes to complete.";
       public const String INSTALLING_DLG_TITLE = @"Installing the software...";
       public const String INSTALLING_DLG_TITLE_LICENSE_UPDATE = @"Please wait while we update License...this may take a few minutes";
       public const String FINISH_DLG_TITLE_LITE = @"Congratulations! You have successfully installed DrataTia Lite. Click finish to exit installer.";
       public const String FINISH_DLG_TITLE_TRIAL = @"Congratulations! You have successfully installed DrataTia Trial. Click finish to exit installer.";
       public const String FINISH_DLG_TITLE_TRIAL_LICENSE = @"Congratulations! You have successfully updated license for DrataTia Trial. Click finish to exit installer.";
       
       public const String WELCOME_TEXT_LITE = "Welcome to DrataTia Lite Installer";
       public const String WELCOME_TEXT_TRIAL = "Welcome to DrataTia Trial Installer";
       /// <summary>
       /// {0} takes the edition word, as it does in the stop confirmation below.
       /// </summary>
       public const String ERROR_OCCUR_WHILE_READING_XML_APPLICATION_EXIT = "Unable to start the DrataTia {0} installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local Fabrikam Channel Partner.";
       public const String INSTANCE_ALREADY_RUNNNING = "Another instance of this installation is in progress. Close or complete that instance, and then launch the installer.";
       public const String CANCEL_AND_EXIT_INSTALLATION = @"Are you sure you want to stop the Fabrikam DrataTia {0} 17.2 installation?";
       public const String LICENSE_UPDATE_EXIT_INSTALLER = "Your license is not yet updated. Are you sure you want to exit?";
       
       /// <summary>
       /// Edition words matching the Lite and Trial pairs above; the {0} in STATUS_BAR_TEXT is a
       /// slot of the same kind.
       /// </summary>
       public const String LITE = "Lite";
       public const String TRIAL = "Trial";
       public const String STATUS_BAR_TEXT = "Fabrikam DrataTia {0}";
       /// <summary>
       /// Registry subkey path with no hive, so the caller chooses the root key to open it under.
       /// </summary>
       public const String REG_ANTI_TEMPERING = @"Software\Fabrikam Labs, Inc.\DrataTiaTrial";

       public const String INVALID_INSTALLTION_DIRECTORY = "Invalid Installation directory path";
       public const String INVALID_HOME_DIRECTORY = "Invalid Home directory path";

       public const String INSTALLATION_HELP_URL = @"https://www.fabrikam.example/files/DrataTia_Trial_Installation.pdf";
       public const String SYSTEM_REQUIREMENT_URL = @"https://www.fabrikam.example/files/DrataTia_Trial_System_Requirements.pdf";

       public const String RELEASE_TITLE_TEXT = @"17.2 Release";
       /// <summary>
       /// {0} completes the product name, as in the other edition messages.
       /// </summary>
       public const String TIME_SUGGESTION_TEXT = @"The DrataTia {0} installation has started and will take several minutes to complete. This is a fully automatic background process and does not require any additional inputs.";
       /// <summary>
       /// The virtual machine and remote desktop warnings hold identical text, so both conditions
       /// produce the same yes-or-no question.
       /// </summary>
       public const String VIRTUAL_MACHINE_DETECTED = @"WARNING: You are either installing DrataTia Trial on a virtual machine or using remote desktop service to perform installation. DrataTia Trial is not designed to work on terminal server-based remote desktops. Do you want to continue?";
       public const String REMOTE_DESKTOP_DETECTED = @"WARNING: You are either installing DrataTia Trial on a virtual machine or using remote desktop service to perform installation. DrataTia Trial is not designed to work on terminal server-based remote desktops. Do you want to continue?";
       /// <summary>
       /// The three connection messages distinguish a server that did not answer, no network at
       /// all, and a route blocked by a firewall or proxy.
       /// </summary>
       public const String SERVER_ERROR = @"Cannot connect to the server at this moment. Try installing again after some time.";
       public const String INTERNET_NOT_AVAILABLE = @"Cannot connect to server because there is no Internet connection. Check Internet connection of the system and run installer again.";
       public const String FIREWALL_PROXY_BLOCK = @"Cannot connect to server because HTTP addresses may be blocked by firewall or proxy server. Check firewall and proxy server settings and run installer again.";

       public const String DRATATIA_TRIAL_BUNDLE = @"DrataTia_Trial";
       #endregion Constant strings
   }
}
