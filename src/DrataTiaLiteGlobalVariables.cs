/*
 * Holds process-wide installer state as public static fields that any code can read and overwrite
 * without locking, so every thread shares the same values. Strings start empty, counters at fixed
 * values and flags false or true as written. The list, array and XML node list fields stay null
 * until assigned.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Media.Imaging;
#endregion Using Directives

namespace AlsaBex
{
    class DrataTiaLiteGlobalVariables
    {
        public static bool DrataTiaLiteInstaller = true;

        /// <summary>
        /// Starts as No until something records the user's choice.
        /// </summary>
        public static ConfirmationResponse confResponse = ConfirmationResponse.No;

        public static string InstallationFolder = String.Empty;
        public static string HomeDirFolder = String.Empty;
        public static string strTempDownloadFolder = String.Empty;

        public static string[] resources;

        public static List<BitmapSource> productGraphics;
        public static int ProductGraphicsIndex = 0;
        public static int ProductGraphicsTimer = 10;
        public static int ProductGraphicsIndexMax = 0;


        public static string strAutomationParameters = String.Empty;
        public static int TrialLicenseFetchingCount = 0;
        public static String TrialLicense = String.Empty;
        public static String Username = String.Empty;
        public static String password = String.Empty;
        public static String MessageBoxTitle = String.Empty;
        /// <summary>
        /// Starts at int.MinValue instead of zero, so an unset code can be told apart from a real
        /// zero.
        /// </summary>
        public static int TrialLicenseResponseCode = int.MinValue;
        public static string strWelcomeText = String.Empty;
        public static string strXMLServerPath = String.Empty;
        public static String StatusBarText = String.Empty;

        public static long MediaSize;
        public static string EncryptedLicenseHash = "";
        public static string SetupExePath = "";

        public static bool bIsTrialExtend = false;
        public static bool bTrialExtendWithReinstall = false;
        public static bool bUseRegressionServer = false;
        public static bool bUseDevServer = false;
        public static bool bIsAutomationMode = false;

        /// <summary>
        /// Both node lists are null until assigned, so readers must check before enumerating them.
        /// </summary>
        public static XmlNodeList DirNodeList;
        public static XmlNodeList FileNodeList;
        public static bool bInstallerLaunchInRepairMode = false;
        public static bool CreateDesktopShortcut;
    }
}
