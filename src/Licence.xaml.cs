/*
 * Window that shows the license text from an embedded resource and keeps Next disabled until the
 * accept radio button is chosen. Accepting opens MainWindow and closes this window. In automation
 * mode the command-line parameters decide instead: without "/acceptlicense" the process exits, and
 * with it the license is accepted without user input. Closing the window reports a cancellation
 * status and then exits.
 */
namespace AlsaBex
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
    using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Navigation;
	/// <summary>
	/// Interaction logic for Licence.xaml
	/// </summary>
	public partial class Licence : System.Windows.Window
	{
		public Licence()
		{
			Logger.WriteToLog("Loading Licence Window");
			InitializeComponent();
			this.Title = DrataTiaLiteGlobalVariables.StatusBarText;
			ReleaseText.Text = "17.2 Release";
			DrataTiaLiteUtil.InitializeProductGraphicsImage();

			Paragraph paragraph = new Paragraph();
			// The name uses the embedded manifest-resource form of namespace, folder and file
			// name.
			paragraph.Inlines.Add(DrataTiaLiteUtil.GetTextFileContent("AlsaBex.Resources.license.txt"));
			FlowDocument doc = new FlowDocument(paragraph); 
			LicenceAgreementText.Document = doc; 
			this.MouseDown += new MouseButtonEventHandler(Window_MouseDown); 
			TitleText.Text = "License Agreement";
			WelcomeText.Text = DrataTiaLiteGlobalVariables.strWelcomeText;
			if (DrataTiaLiteGlobalVariables.bIsAutomationMode == true) //if accept agreement from command line started in silent mode
			{
				// This is a case-sensitive substring search, so the switch may appear anywhere in
				// the parameter string but must be written exactly as shown.
				if (DrataTiaLiteGlobalVariables.strAutomationParameters.IndexOf("/acceptlicense") == -1)
				{
					Logger.WriteToLog("Licence aggreement not accepted by automation parameters..exiting installer");

					// Environment.Exit ends the process at once with exit code 0.
					Environment.Exit(0);
					System.Windows.Application.Current.Shutdown();
				}
				else
				{
					Logger.WriteToLog("Licence agreement accepted by automation parameter");
					AcceptLicenseRadioBtn.IsChecked = true;
					// Calling this from the constructor opens MainWindow and closes this window
					// before it has been shown.
					AcceptLicenceAgreement();
				}
			}
			else
			{
				// In interactive mode, Reject starts selected and Next is drawn with the grey
				// disabled image, so the user has to click Accept to go on.
				RejectLicenseRadioBtn.IsChecked = true;
				Uri resourceLocater = new Uri("Resources/Button_disable.png", System.UriKind.Relative);
				System.Windows.Resources.StreamResourceInfo streamInfo = System.Windows.Application.GetResourceStream(resourceLocater);
				System.Windows.Media.Imaging.BitmapFrame temp = System.Windows.Media.Imaging.BitmapFrame.Create(streamInfo.Stream);
				ImageBrush brush = new ImageBrush();
				brush.ImageSource = temp;
				LicenceAgreementNextBtn.Background = brush;
				LicenceAgreementNextBtn.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Gray); 
				if ((RejectLicenseRadioBtn.IsChecked == true) && (RejectLicenseRadioBtn.IsChecked != null))
				{
					LicenceAgreementNextBtn.IsEnabled = false;
				}
			}
		}

		void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove needs the left button to be held, so it is called only for that button;
			// this lets the user drag the window from any point.
			if (e.ChangedButton == MouseButton.Left)
				this.DragMove();
		}

		private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
		{
			// Reports status -2 with a cancellation message before the process ends.
			DrataTiaLiteUtil.UpdateStatusToPortal("DrataTia_Trial", 
                -2, "User cancelled installation");
            Environment.Exit(0);
            System.Windows.Application.Current.Shutdown();
		}

		private void Hyperlink_RequestNavigateInstHelp(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			// Process.Start hands the URL to the system's default handler. Any failure is ignored,
			// and the event is marked handled so the Hyperlink does not try to navigate itself.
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

		private void LicenceAgreementNextBtn_Click(object sender, RoutedEventArgs e)
		{
			Logger.WriteToLog("Next Button clicked");
				AcceptLicenceAgreement();
		}

		/// <summary>
		/// MainWindow is constructed before Show is attempted. An exception from Show is only
		/// logged, and this window closes in either case.
		/// </summary>
		private void AcceptLicenceAgreement()
		{
			Logger.WriteToLog("Launching Main window");
			MainWindow mainWindow = new MainWindow();
            try
            {
			    mainWindow.Show();
            }
            catch (Exception)
            {
                Logger.WriteToLog("MainWindow page not shown as it can be accept by command line");
            }
			this.Close();
		}

		private void RejectButtonClicked(object sender, RoutedEventArgs e)
		{
			// Acts only when Next is enabled, so clicking Reject again does not reload the
			// disabled image.
			if (LicenceAgreementNextBtn.IsEnabled)
			{
				Logger.WriteToLog("Rejecting Licence");
                System.Uri tempURI = new System.Uri("Resources/Button_disable.png", System.UriKind.Relative);
                System.Windows.Resources.StreamResourceInfo streamInfo = System.Windows.Application.GetResourceStream(tempURI);
                System.Windows.Media.Imaging.BitmapFrame temp = System.Windows.Media.Imaging.BitmapFrame.Create(streamInfo.Stream);
                ImageBrush brush = new ImageBrush();
                brush.ImageSource = temp;
                LicenceAgreementNextBtn.Background = brush;
                LicenceAgreementNextBtn.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Gray);
				LicenceAgreementNextBtn.IsEnabled = false;
			}
		}

		private void AcceptButtonClicked(object sender, RoutedEventArgs e)
		{
			// Mirrors the reject handler: acts only while Next is disabled, then restores the
			// normal image and black text and enables the button.
			if (LicenceAgreementNextBtn.IsEnabled == false)
			{
				Logger.WriteToLog("Accepting Licence");
                System.Uri tempURI = new System.Uri("Resources/Button_Image.png", System.UriKind.Relative);
                System.Windows.Resources.StreamResourceInfo streamInfo = System.Windows.Application.GetResourceStream(tempURI);
                System.Windows.Media.Imaging.BitmapFrame temp = System.Windows.Media.Imaging.BitmapFrame.Create(streamInfo.Stream);
                ImageBrush brush = new ImageBrush();
                brush.ImageSource = temp;
                LicenceAgreementNextBtn.Background = brush;
                LicenceAgreementNextBtn.Foreground =new SolidColorBrush(System.Windows.Media.Colors.Black); 
				LicenceAgreementNextBtn.IsEnabled = true;
			}
		   
		}
       
	}
}
