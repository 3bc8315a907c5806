/*
 * Collects a user name and password, either from the form or, in unattended mode, from the
 * automation parameters, stores them in the shared global settings and signs in to the portal.
 * SignIn first checks for a network connection. GetAuthenticationResponse then posts the machine
 * fingerprint as JSON, with a Basic authorization header, to one of three portal addresses chosen
 * by the dev and regression flags. A zero result code stores the returned hash, records whether a
 * trial of the product is already installed, and replaces this window with the licence window.
 * Every failure goes through SignInFailed, which shows the message or, when unattended, ends the
 * process.
 */
namespace AlsaBex
{
	using System;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Windows;
	using System.Windows.Input;
	using System.Web.Script.Serialization;
	/// <summary>
	/// Interaction logic for AuthWindow.xaml
	/// </summary>
	public partial class AuthWindow : System.Windows.Window
	{
		public AuthWindow()
		{
			Logger.WriteToLog("Loading Auth Window");
			InitializeComponent();
			this.Title = DrataTiaLiteGlobalVariables.StatusBarText;
			WelcomeText.Text = DrataTiaLiteGlobalVariables.strWelcomeText;
			ReleaseText.Text = "17.2 Release";
			TitleText.Text = "Enter your user name and password";
			this.MouseDown += new MouseButtonEventHandler(Window_MouseDown);
			// In unattended mode the credentials come from "/username=" and "/password=" in the
			// automation parameters; without them the process exits without showing the window.
			if (DrataTiaLiteGlobalVariables.bIsAutomationMode == true)
			{
				string strUserName = GetAutomationArgumentValue(Constants.AUTOMATION_USERNAME_ARGUMENT);
				string strPassword = GetAutomationArgumentValue(Constants.AUTOMATION_PASSWORD_ARGUMENT);
				// A user name of only spaces counts as missing, but a password is rejected only
				// when empty, so a password of spaces is passed on; AuthNextBtn_Click keeps the
				// same rule.
				if (String.IsNullOrWhiteSpace(strUserName) || String.IsNullOrEmpty(strPassword))
				{
					Logger.WriteToLog("User name or password not received by automation parameters..exiting installer");
					Environment.Exit(0);
					System.Windows.Application.Current.Shutdown();
				}
				DrataTiaLiteGlobalVariables.Username = strUserName;
				DrataTiaLiteGlobalVariables.password = strPassword;
				// SignIn runs inside the constructor, before the window is ever shown; on success
				// it opens the licence window and closes this one.
				SignIn();
			}
		}

		/// <summary>
		/// The text after "argument=", up to the next '/'; empty when the argument is not given.
		/// </summary>
		private static string GetAutomationArgumentValue(string strArgument)
		{
			// Only the first match counts. The offset passed on is that of the '=' itself: IndexOf
			// gives where the argument starts, and adding its length skips just the name, so a
			// 9-character argument found at 0 yields 9.
			int nIndex = DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf(strArgument + "=");
			if (nIndex == -1)
			{
				return String.Empty;
			}
			return DrataTiaLiteUtil.GetTextBetweenQuotes(nIndex + strArgument.Length);
		}

		void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove throws unless the left button is down, hence the check.
			if (e.ChangedButton == MouseButton.Left)
				this.DragMove();
		}

		private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
		{
			DrataTiaLiteUtil.UpdateStatusToPortal("DrataTia_Trial",
				-2, "User cancelled installation");
			Environment.Exit(0);
			System.Windows.Application.Current.Shutdown();
		}

		private void Hyperlink_RequestNavigateInstHelp(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("https://www.vendor.example/files/Trial_Installation.pdf");
			}
			catch (Exception)
			{
			}
			finally
			{
				e.Handled = true;
			}
		}

		private void Hyperlink_RequestNavigateSysReq(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("https://www.vendor.example/files/Trial_System_Requirements.pdf");
			}
			catch (Exception)
			{
			}
			finally
			{
				e.Handled = true;
			}
		}

		private void AuthNextBtn_Click(object sender, RoutedEventArgs e)
		{
			Logger.WriteToLog("Next Button clicked");
			if (String.IsNullOrWhiteSpace(UserNameText.Text))
			{
				MessageBox.Show(Constants.USER_NAME_CAN_NOT_BE_BLANK, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				UserNameText.Focus();
				return;
			}
			if (String.IsNullOrEmpty(PasswordText.Password))
			{
				MessageBox.Show(Constants.PASSWORD_CAN_NOT_BE_BLANK, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				PasswordText.Focus();
				return;
			}
			DrataTiaLiteGlobalVariables.Username = UserNameText.Text;
			DrataTiaLiteGlobalVariables.password = PasswordText.Password;
			// On failure SignIn leaves this window open, so the user can correct the entries and
			// press Next again.
			SignIn();
		}

		/// <summary>
		/// Posts this machine's fingerprint with the user's credentials to the portal. Code 0
		/// opens the licence window; any failure is shown and the window stays, or, when
		/// unattended, logged and the installer exits.
		/// </summary>
		private void SignIn()
		{
			if (!DrataTiaLiteUtil.IsInternetConnectionAvailable())
			{
				SignInFailed(Constants.INTERNET_NOT_AVAILABLE);
				return;
			}

			AuthenticationResponse authenticationResponse;
			try
			{
				// Only WebException is caught here, which GetResponse also raises for an error
				// status from the server; any other exception goes up to the caller.
				authenticationResponse = GetAuthenticationResponse();
			}
			catch (WebException we)
			{
				Logger.WriteToLog("Exception occured while getting response from server" + we.Message);
				SignInFailed(Constants.SERVER_ERROR);
				return;
			}

			int nErrorCode = int.Parse(authenticationResponse.code);
			Logger.WriteToLog("ErrorCode received from server is: " + nErrorCode);
			if (nErrorCode != 0)
			{
				SignInFailed(authenticationResponse.message);
				return;
			}

			DrataTiaLiteGlobalVariables.EncryptedLicenseHash = authenticationResponse.hash;
			string productDisplayName = DrataTiaLiteUtil.GetProductDisplayName("{2D444666-5875-4B28-9ED8-15F750802BF5}");
			// True only when the product is installed, has a display name, and that name contains
			// "Trial" in exactly that case; a missing product or a name without that word gives
			// false.
			DrataTiaLiteGlobalVariables.bIsTrialExtend = DrataTiaLiteUtil.CheckIfProductIsInstalled("{2D444666-5875-4B28-9ED8-15F750802BF5}")
				&& !String.IsNullOrEmpty(productDisplayName) && productDisplayName.IndexOf("Trial") >= 0;
			Logger.WriteToLog("Signed in. Trial already installed: " + DrataTiaLiteGlobalVariables.bIsTrialExtend);

			Logger.WriteToLog("Launching Licence window");
			Licence licence = new Licence();
			try
			{
				licence.Show();
			}
			catch (Exception)
			{
				Logger.WriteToLog("Licence page not shown as it can be accept by command line");
			}
			this.Close();
		}

		private void SignInFailed(string strMessage)
		{
			Logger.WriteToLog("Sign in failed: " + strMessage);
			// When unattended, the process ends here and no message box appears; otherwise the
			// message is shown, the caller returns, and the window stays.
			if (DrataTiaLiteGlobalVariables.bIsAutomationMode == true)
			{
				Environment.Exit(0);
				System.Windows.Application.Current.Shutdown();
			}
			MessageBox.Show(strMessage, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private static AuthenticationResponse GetAuthenticationResponse()
		{
			HttpWebRequest httpWebRequest = null;
			// The dev flag is tested first, so it wins when both flags are set; with neither set,
			// the production address is used.
			if (DrataTiaLiteGlobalVariables.bUseDevServer == true)
			{
				httpWebRequest = (HttpWebRequest)WebRequest.Create("https://dev.trial-portal.example/dratatia/tpf_ws/auth");
			}
			else if (DrataTiaLiteGlobalVariables.bUseRegressionServer == true)
			{
				httpWebRequest = (HttpWebRequest)WebRequest.Create("https://regr.trial-portal.example/dratatia/tpf_ws/auth");
			}
			else
			{
				httpWebRequest = (HttpWebRequest)WebRequest.Create("https://trial-portal.example/dratatia/tpf_ws/auth");
			}
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentType = "application/json";

			string strJsonData = DrataTiaLiteUtil.GetAuthenticationTokenFromFingerPrintUtility(Constants.DRATATIA_TRIAL_BUNDLE);
			// ContentLength is the UTF-8 byte count, not the character count, and it must be set
			// before the request stream is opened.
			byte[] bytes = new UTF8Encoding().GetBytes(strJsonData);
			httpWebRequest.ContentLength = bytes.Length;

			string base64auth = string.Format("{0}:{1}", DrataTiaLiteGlobalVariables.Username, DrataTiaLiteGlobalVariables.password);
			// The header carries the base64 of "user:password", taken from Encoding.Default bytes;
			// for user "ab" and password "cd" it is "Basic YWI6Y2Q=".
			httpWebRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(base64auth));
			using (Stream requestStream = httpWebRequest.GetRequestStream())
			{
				requestStream.Write(bytes, 0, bytes.Length);
			}

			using (WebResponse webResponse = httpWebRequest.GetResponse())
			using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
			{
				return new JavaScriptSerializer().Deserialize<AuthenticationResponse>(sr.ReadToEnd());
			}
		}
	}
}
