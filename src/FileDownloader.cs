/*
 * Downloads one file from a URL into a local folder and makes up to five attempts until the local
 * file's checksum matches the expected value. StartDownload runs synchronously on the calling
 * thread and reads 1024-byte chunks. It reports progress through UpdateProgessCallback, using
 * positive chunk sizes and negative totals to take back a failed attempt's bytes. The pause,
 * resume and cancel handlers set flags that the read loop checks once per chunk, and a paused
 * reader blocks on an AutoResetEvent until resume or cancel sets it. The fields isPaused,
 * isCanceled, isExceptionOccured, stream and responseStream carry state between the attempt's try
 * block, its finally block and those handlers.
 */
namespace AlsaBex
{
	using Microsoft.Win32;

	using System;
	using System.Net;
	using System.IO;
	using System.Windows;

	using System.Threading;
	
	public delegate void StopAllDownloads(Thread thread, string errorMessage, HttpStatusCode errorStatusCode);
	public delegate void DelegateDownloadComplete(System.Threading.Thread dist_Thread, string pInstPath);
	/// <summary>
	/// pBytesRead is a delta added to the media's progress: positive for each chunk written,
	/// negative to subtract an attempt's bytes after a checksum mismatch or an exception.
	/// </summary>
	public delegate void DelegateUpdateProgessCallback(string mediaName, long pBytesRead);
	public delegate void CancelParallelThreadDownload(string cancelThreadName);
	/// <summary>
	/// Receives the thread that ran StartDownload when the attempts end without a local file whose
	/// checksum matches.
	/// </summary>
	public delegate void ExceptionInFileDownloaderDelegate(Thread retryThread);
	/// <summary>
	/// The user's answer on files already present: No and YesToAll both download them again.
	/// </summary>
	public enum ConfirmationResponse { No, YesToAll }
	
	/// <summary>
	///	This class is used to download a single specified file, verifying its checksum and retrying on failure.
	///	Progress is reported through the UpdateProgessCallback event so that progress bars can be set 
	///	even during parallel download.
	/// </summary>
	public class FileDownloader
	{
		private string mediaPath;
		private FileUrlAndChecksum urlAndChecksum;
		public FileUrlAndChecksum URLANDCHECKSUM
		{
			get
			{
				return this.urlAndChecksum;
			}
		}

		public event StopAllDownloads StopAllDownloads;
		/// <summary>
		/// Implements the DownloadCompleted callback to be called on download completion of each file.
		/// </summary>
		public event DelegateDownloadComplete DownloadCompleted;
		/// <summary>
		/// Implements the UpdateProgressCallback procedure to be invoked by the FileDownloader to update the progress bar for the given media.
		/// </summary>
		public event DelegateUpdateProgessCallback UpdateProgessCallback;
		/// <summary>
		/// Called when the downloading of any file is cancelled by the user
		/// </summary>
		public event Action DownloadCanceled;

		public event CancelParallelThreadDownload CancelParallelThread;

		public event ExceptionInFileDownloaderDelegate ExceptionInFileDownloader;

		private string downloadPath;
		private bool isPaused = false;

		/// <summary>
		/// Starts signaled, so the first WaitOne after a pause consumes that signal and returns at
		/// once; a later WaitOne blocks until resume or cancel calls Set.
		/// </summary>
		private System.Threading.AutoResetEvent waitRun_m = new System.Threading.AutoResetEvent(true);

		private ConfirmationResponse userResponse;

		private delegate void DelegateStartDownload(string fileName);

		public FileDownloader(string mediaName, FileUrlAndChecksum url, string downloadPath,ConfirmationResponse confResponse, string argMediaPath)
		{
			this.urlAndChecksum = url;

			this.downloadPath = downloadPath;
            this.mediaPath = argMediaPath;

			this.mediaName = mediaName;
            this.userResponse = confResponse;
			CancelParallelThread += new CancelParallelThreadDownload(FileDownloader_CancelParallelThread);
		}

		void FileDownloader_CancelParallelThread(string mediaName)
		{
		}

		/// <summary>
		/// Clears the flag before restarting, so the restarted StartDownload begins with no
		/// exception recorded.
		/// </summary>
		private void OnDownloadExceptionResolved()
		{
			if (isExceptionOccured)
			{
				isExceptionOccured = false;
				StartDownload();
			}
		}
		private void DownloadCompletedWithErrors(string errorMessage)
		{
			System.Windows.MessageBox.Show(errorMessage, DrataTiaLiteGlobalVariables.MessageBoxTitle,MessageBoxButton.OK,MessageBoxImage.Error);

		}
		public void StartDownload()
		{
			isStarted = true;
			// The query string is cut at the first "?" before taking the file name, so a URL path
			// ending in setup.zip followed by ?x=1 gives setup.zip.
			int fileparam = urlAndChecksum.FILEURL.IndexOf("?");
			string strFileName;
			if (fileparam >= 0)
			{
				strFileName = Path.GetFileName(urlAndChecksum.FILEURL.Substring(0, urlAndChecksum.FILEURL.IndexOf("?")));
			}
			else
			{
				strFileName = Path.GetFileName(urlAndChecksum.FILEURL);
			}
			string strLocalFileName = downloadPath + "//" + strFileName;

            // A failure here is only shown to the user; the loop still runs, and File.Create then
            // throws inside the attempt's try block, which counts as a failed attempt.
            try
            {
                if (Directory.Exists(downloadPath) == false)
                {
                    Directory.CreateDirectory(downloadPath);
                }
            }
            catch (Exception dirException)
            {
                System.Windows.MessageBox.Show(dirException.Message, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
			
			// One buffer serves every attempt; iAttempt goes from 1 to at most 5.
			int iAttempt = 0;
			byte[] b = new byte[1024];
            int iBytesRead = 0;
			do
			{
				iAttempt++;
				// if file is existing and checksum is matching, skip the download unless the user has chosen to overwrite
				// elseif file is existing but checksum is not matching delete it and download it again
				long iTotalBytesRead = 0;

				try
				{
                    HttpWebRequest hwReq = null;
                    if (File.Exists(strLocalFileName))
					{
						// A matching file is deleted for both ConfirmationResponse values. The
						// else branch sets skipfinallyIfFileExists because the finally block still
						// runs after the return, and without the flag it would check the checksum
						// and raise DownloadCompleted a second time.
						if (DrataTiaLiteUtil.GetFileChecksum(strLocalFileName) == urlAndChecksum.FILECHECKSUM) 
						{ 
                            if (userResponse == ConfirmationResponse.No || userResponse == ConfirmationResponse.YesToAll)
							{
								File.Delete(strLocalFileName);
                            }
							else
							{
                                skipfinallyIfFileExists = true;
                                DownloadCompleted(System.Threading.Thread.CurrentThread, mediaPath);
                                FileInfo finfo = new FileInfo(strLocalFileName);
                                UpdateProgessCallback(mediaName, finfo.Length);
                                Logger.WriteToLog("Skipping download of " + strFileName + " DataSize is " + finfo.Length);
                                return;

                            }

						}
						else
						{
							// A file with a wrong checksum is treated as a partial download and
							// removed before it is fetched again.
							File.Delete(strLocalFileName);
							Logger.WriteToLog("Found partially downloaded file, Deleting it: " + strFileName);
	
						}
					}
					
					hwReq = (HttpWebRequest)HttpWebRequest.Create(urlAndChecksum.FILEURL);
                    // Both values are in milliseconds: 180 seconds to get the response and 300
                    // seconds for each read from its stream.
                    hwReq.Timeout = 180000;
                    hwReq.ReadWriteTimeout = 300000;
                    // Grouping connections by media name lets cancel close only this media's
                    // connections through CloseConnectionGroup.
                    hwReq.ConnectionGroupName = mediaName;
                    hwReq.UseDefaultCredentials = true;
                    // Seeding from a new GUID's hash gives downloaders started at the same moment
                    // different seeds. Next(10, 50) returns 10 to 49, so each request waits 400 to
                    // 1960 ms, which staggers their starts.
                    Random random = new Random(Guid.NewGuid().GetHashCode());

                    int rand_num = random.Next(10, 50);

                    System.Threading.Thread.Sleep(40*rand_num);
    				using (HttpWebResponse hwResponse = (HttpWebResponse)hwReq.GetResponse())
    				{
   						Logger.WriteToLog( hwReq.Address.ToString() + " Status is " + hwResponse.StatusCode.ToString());
    					Logger.WriteToLog("Starting download of " + strFileName + "   Attempt no " + iAttempt.ToString() + " DataSize is " +hwResponse.ContentLength);
						// Both streams are kept in fields so that the finally block can read the
						// file length and close them.
						responseStream = hwResponse.GetResponseStream();
						stream = File.Create(strLocalFileName);
						while ((iBytesRead = responseStream.Read(b, 0, b.Length)) > 0)
						{
							// Pause is seen only between chunks; WaitOne blocks this thread until
							// the event is set.
							if (isPaused)
							{
                                Logger.WriteToLog(mediaName);
								waitRun_m.WaitOne();
							}
							// Returning here still runs the finally block; with no exception
							// recorded, that block deletes the partial file and raises
							// DownloadCanceled.
							if (isCanceled)
							{
                                Logger.WriteToLog("Before Cancel :: Concurrent connections = " + hwReq.ServicePoint.CurrentConnections);
								hwResponse.Close();
                                hwReq.ServicePoint.CloseConnectionGroup(mediaName);
                                Logger.WriteToLog("After Cancel :: Concurrent connections = " + hwReq.ServicePoint.CurrentConnections);
								return;
							}
							stream.Write(b, 0, iBytesRead);

							// Each chunk's size is sent as a delta, not as a running total.
							UpdateProgessCallback(mediaName, iBytesRead);
						}
						hwResponse.Close();
    				}

				}
                catch (System.Net.WebException webException)
                {
                    // Every WebException branch sets the same flag; the status only changes the
                    // logged text.
                    this.isExceptionOccured = true;
                    if (webException.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                    {
                        isExceptionOccured = true;
                        string strExceptionInformation = "Download server threw a NOT FOUND exception for the url:\n" + urlAndChecksum.FILEURL + "\nVerify that the server is up and running.";
                        Logger.WriteToLog(strExceptionInformation);
                        Logger.WriteToLog(webException.Message);
                    }
                    else if (webException.Status == System.Net.WebExceptionStatus.Timeout)
                    {
                        isExceptionOccured = true;
                        string strExceptionInformation = "Download server threw Timeout exception for the url:\n" + urlAndChecksum.FILEURL + "\nVerify that the server is up and running.";
                        Logger.WriteToLog(strExceptionInformation);
                        Logger.WriteToLog(webException.Message);
                    }
                    else if (webException.Status == System.Net.WebExceptionStatus.ProtocolError)
                    {
                        isExceptionOccured = true;
                        string strExceptionInformation = "Download server threw ProtocolError exception for the url:\n" + urlAndChecksum.FILEURL + "\nVerify that the server is up and running.";
                        Logger.WriteToLog(strExceptionInformation);
                        Logger.WriteToLog(webException.Message);
                    }
                    else
                    {
                        isExceptionOccured = true;
                        string strExceptionInformation = "Download server threw an generic exception for the url:\n" + urlAndChecksum.FILEURL;
                        Logger.WriteToLog(strExceptionInformation);
                        Logger.WriteToLog(webException.Message);
                    }
                }
				catch (System.IO.IOException ioError)
				{
					Logger.WriteToLog(ioError.Message);
					isExceptionOccured = true;
				}
				catch (Exception exc)
				{
                    Logger.WriteToLog(exc.Message);
                    isExceptionOccured = true;
				}
				finally
				{
					if (isExceptionOccured == false)
					{

                        Logger.WriteToLog("File download completed without any errors. Url = "
							+ urlAndChecksum.FILEURL);
						if (responseStream != null)
							responseStream.Close();
						if (stream != null)
						{
							// The length is taken before the stream is closed, because a closed
							// FileStream can no longer report it; this is the byte count written
							// in this attempt.
							if (stream.CanRead)
							{
								iTotalBytesRead = stream.Length;
							}

							if (stream.CanWrite)
								stream.Close();
						}

						if (isCanceled)
						{
							if (File.Exists(strLocalFileName))
							{
								File.Delete(strLocalFileName);
							}
							DownloadCanceled();
							Logger.WriteToLog("Download Cancelled : " + strFileName);
						}
						
						
						// If the checksum does not match, the attempt's byte count is subtracted
						// so the progress bar falls back to its value before the attempt, and the
						// thread waits 5 seconds before the loop tries again.
						if (isPaused == false && isCanceled == false && skipfinallyIfFileExists == false)
						{
							if (DrataTiaLiteUtil.GetFileChecksum(strLocalFileName) != urlAndChecksum.FILECHECKSUM) 
							{
								UpdateProgessCallback(mediaName, iTotalBytesRead * -1);
								Logger.WriteToLog("Download completed without any error. File checksum does not match. iAttempt = " + iAttempt);
								System.Threading.Thread.Sleep(5000);
							}
							else
							{
								DownloadCompleted(System.Threading.Thread.CurrentThread, mediaPath);
								Logger.WriteToLog("Completing download of " + strFileName);
							}
						}
						// An attempt that ends with the pause flag set raises completion only when
						// the checksum matches.
						if ((isPaused == true) && (isCanceled == false))
						{
							
							if (DrataTiaLiteUtil.GetFileChecksum(strLocalFileName) == urlAndChecksum.FILECHECKSUM)
							{
								DownloadCompleted(System.Threading.Thread.CurrentThread, mediaPath);
								Logger.WriteToLog("Completing download of at pause " + strFileName);
							}
						}
					}
					else
					{
                        Logger.WriteToLog("An exception occured when downloading file : " + urlAndChecksum.FILEURL);
						// On failure, the bytes written are subtracted from progress, the partial
						// file is removed and the thread waits 5 seconds before the next attempt.
						if (stream != null && stream.CanRead)
						{
							iTotalBytesRead = stream.Length;
							UpdateProgessCallback(mediaName, iTotalBytesRead * -1);
						}
						if (stream != null && stream.CanWrite)
							stream.Close();

						if (File.Exists(strLocalFileName))
						{
							File.Delete(strLocalFileName);
							Logger.WriteToLog("Deleting partially downloaded file: " + strFileName + " of Size " + iTotalBytesRead);
						}
						System.Threading.Thread.Sleep(5000);

						// Clearing the flag lets the next attempt's finally block judge that
						// attempt on its own result.
						isExceptionOccured = false;
					}


				}
				// The loop ends early only when a file with a matching checksum exists; otherwise
				// it stops after the fifth attempt.
				if ((File.Exists(strLocalFileName)) && (DrataTiaLiteUtil.GetFileChecksum(strLocalFileName)== urlAndChecksum.FILECHECKSUM))
				{
					break;
				}
			} while (iAttempt < 5);
			// Raised once, after all attempts, if no file with a matching checksum is left.
			if (File.Exists(strLocalFileName) == false || (DrataTiaLiteUtil.GetFileChecksum(strLocalFileName) != urlAndChecksum.FILECHECKSUM))
			{
				ExceptionInFileDownloader(Thread.CurrentThread);
			}
		}
		
		/// <summary>
		/// Sets the flag only for the media passed; the reader sees it at its next chunk.
		/// </summary>
		public void Media_OnPauseDownloadMedia(bool isPaused, Media pausedMedia)
		{
			if (this.isPaused == false)
			{
				// Only the matching media's downloader pauses, as with resume, so a shared pause
				// event never blocks a downloader that its resume would not wake.
				if (mediaName == pausedMedia.MediaName)
				{
					this.isPaused = true;
				}
			}
		}

		/// <summary>
		/// Set wakes a reader blocked in WaitOne, which then carries on with the next chunk.
		/// </summary>
		public void Media_OnResumeDownloadMedia(bool isResumed, Media resumedMedia)
		{
			if (this.isPaused == true)
			{
				if (mediaName == resumedMedia.MediaName)
				{
					this.isPaused = false;
					waitRun_m.Set();
				}

			}
		}

		/// <summary>
		/// The media argument is not compared with mediaName, so every call to this method cancels
		/// this downloader. If the reader is paused, Set wakes it so that it can see isCanceled and
		/// return.
		/// </summary>
		public void Media_OnCancelMediaDownload(Media canceldMedia)
		{
			if (isCanceled == false)
			{
				isCanceled = true;
				if (isPaused == true)
				{
					waitRun_m.Set();
				}
			}
		}

		bool isCanceled = false;
        /// <summary>
        /// The setter changes only the flag and does not set waitRun_m, so clearing it does not
        /// wake a blocked reader.
        /// </summary>
        public bool IsPaused
        {
            get { return (isPaused); }
            set 
            {
                isPaused = value; 
            }
        }
		
		bool isStarted;
		
		public string mediaName
		{
			get;
			set;
		}

		/// <summary>
		/// Once set, the finally block skips both checksum checks and the completion event for the
		/// rest of the run.
		/// </summary>
		bool skipfinallyIfFileExists = false;

		private Stream responseStream;
		private Stream stream;

        bool isExceptionOccured = false;
        public bool IsExceptionOccured
        {
            get { return (isExceptionOccured); }
            set { this.isExceptionOccured = value; }
        }
    }
}
