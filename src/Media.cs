/*
 * Represents one downloadable media item as a WPF user control. It fans its URL and checksum list
 * out into one FileDownloader per file and drives them through its own FileDownloadController.
 * Construction copies the MediaInfo values and wires each downloader to the shared DownloadManager
 * singleton for file completion and resume, and to this media for pause, cancel and progress.
 * OnDownloadStart starts the controller, and the byte counts that downloaders report are
 * marshalled to the dispatcher thread and summed into BytesDownloaded. On completion the
 * downloaders are detached from the shared resume event, and CancelDownloadOnApplicationClose
 * pushes a cancel to each of them.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

#endregion

namespace AlsaBex
{
    /// <summary>
    /// Handlers receive the Media that raised the event.
    /// </summary>
    public delegate void PauseMediaDownload(bool isPaused, Media media);
    public delegate void ResumeMediaDownload(bool isResumed, Media media);
    public delegate void CancelMediaDownload(Media media);
    public delegate void ProgressDelegate(string mediaName, long bytesDownloaded);

    public class Media : UserControl
    {
        #region Events
        public event PauseMediaDownload OnPauseMediaDownload;
        public event ResumeMediaDownload OnResumeMediaDownload;
        public event CancelMediaDownload OnCancelMediaDownload;
        public event ProgressDelegate OnMediaProgressUpdate;
        #endregion

        #region Private variables
        private Boolean installAfterDownload;
        private int n;
        private double dAvgEstimatedTime;
        private int iEstimateTimeQ;
        private int iEstimateTimeR;
        private bool ExceptionOccuredInFileDownloader;
        public bool isActive;
        /// <summary>
        /// Holds one downloader per FileUrlAndChecksum, filled once in AddDownloader and then
        /// handed to the controller.
        /// </summary>
        private IList<FileDownloader> downloaders = new List<FileDownloader>();
        private FileDownloadController controller = new FileDownloadController();
        private List<FileUrlAndChecksum> urlsAndChecksums;

        private string downloadPath = null;
        public DateTime mediaStartTime;
        private string mediaPath;
        private string mediaName = null;
        private ConfirmationResponse userAction = ConfirmationResponse.No;
        private double[] dEstimatedTimeAry = new double[10];

        private object _lockObjectLocker = new object();
        private string mediaVersion;
        private object _lockObject = new object();

        #endregion

        #region Properties

        public ConfirmationResponse USERACTION
        {
            get { return userAction; }
            set { userAction = value; }
        }
        public string MediaName
        {
            get { return mediaName; }
            set { mediaName = value; }
        }
        /// <summary>
        /// The total comes from MediaInfo; BytesDownloaded grows by each increment reported to
        /// UpdateDownloadProgress.
        /// </summary>
        public long TotalBytesToBeDownloaded { get; set; }
        public long BytesDownloaded { get; set; }
        internal FileDownloadController Controller
        {
            get { return controller; }
        }
        public string DownloadPath
        {
            get { return downloadPath; }
        }
        public bool IsStarted { get; set; }
        public bool IsResumed { get; set; }
        public bool IsDownloaded { get; set; }
        public bool IsPaused { get; set; }
        public bool IsCanceled { get; set; }
        public string MEDIAVERSION
        {
            get { return mediaVersion; }
            set { this.mediaVersion = value; }
        }
        public string MEDIAPATH
        {
            get { return mediaPath; }
            set { mediaPath = value; }
        }
        /// <summary>
        /// Wraps the auto-property mediaType declared further down, not a field.
        /// </summary>
        public string MediaType
        {
            get { return mediaType; }
            set { mediaType = value; }
        }
        public DateTime MediaStartTime
        {
            get
            {
                return mediaStartTime;
            }
            set
            {
                mediaStartTime = value;
            }
        }
        public Boolean InstallAfterDownload
        {
            get { return this.installAfterDownload; }
            set { this.installAfterDownload = value; }
        }
        #endregion

        #region Constructors
        public Media(MediaInfo eachMedia, String downloadPath, ConfirmationResponse confResponse, String argMediaPath)
        {
            // All fields are assigned before AddDownloader runs, because AddDownloader reads
            // mediaName to label every downloader.
            this.userAction = confResponse;

            this.urlsAndChecksums = eachMedia.URLS;
            this.downloadPath = downloadPath;
            this.mediaPath = argMediaPath;
            TotalBytesToBeDownloaded = eachMedia.TOTALBYTESTOBEDOWNLOADED;
            this.mediaName = eachMedia.MEDIANAME;
            this.MediaType = eachMedia.MEDIATYPE;
            this.mediaVersion = eachMedia.MEDIAVERSION;
            this.mediaStartTime = eachMedia.MediaStartTime;
            this.installAfterDownload = eachMedia.InstallAfterDownload;
            AddDownloader(urlsAndChecksums, downloadPath, confResponse, mediaPath);
        }
        #endregion

        #region AddDownloader
        /// <summary>
        /// The parameter shadows the field of the same name, and the constructor passes that field,
        /// so both hold the same list. An empty list gives the controller no downloaders.
        /// </summary>
        private void AddDownloader(IList<FileUrlAndChecksum> urlsAndChecksums, string downloadPath, ConfirmationResponse confResponse, String argMediaPath)
        {
            FileDownloader fileDownloader;
            foreach (FileUrlAndChecksum urlAndChecksum in urlsAndChecksums)
            {
                fileDownloader = new FileDownloader(mediaName, urlAndChecksum, downloadPath, confResponse, argMediaPath);
                // Completion is reported to the singleton manager, while resume comes from the
                // manager's shared controller rather than from this media's OnResumeMediaDownload
                // event.
                fileDownloader.DownloadCompleted += DownloadManager.Instance.OnFileDownloadCompleted;
                downloaders.Add(fileDownloader);
                this.OnPauseMediaDownload += fileDownloader.Media_OnPauseDownloadMedia;
                DownloadManager.Instance.MediaDownloadController.ResumeDownload += fileDownloader.Media_OnResumeDownloadMedia;
                OnCancelMediaDownload += fileDownloader.Media_OnCancelMediaDownload;
                fileDownloader.UpdateProgessCallback += new DelegateUpdateProgessCallback(UpdateDownloadProgress);
            }
            // Called after the loop so the controller receives the complete list of downloaders.
            controller.ControlDownloaders(downloaders, this);
            // Multicast handlers run in subscription order, so the manager hears of completion
            // before this media unhooks the resume event.
            controller.MediaDownloadCompleted += DownloadManager.Instance.OnMediaDownloadCompleted;
            controller.MediaDownloadCompleted += OnMediaDownloadCompleted;
        }
        #endregion AddDownloader

   #region ACtion functions for Media
        public void OnDownloadStart()
        {
            // The flags and start time are reset before StartDownload, so the media reads as
            // started and unpaused once downloading begins.
            IsStarted = true;
            IsResumed = false;
            IsPaused = false;
            isActive = true;
            MediaStartTime = DateTime.Now;
            controller.StartDownload();
        }

        #endregion

        #region Progress functions
        public void UpdateDownloadProgress(string mediaName, long bytesDownloaded)
        {
            // Off the dispatcher thread, the call is re-run synchronously through
            // Dispatcher.Invoke and this invocation returns, so the summing below only ever
            // happens on the dispatcher thread.
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new DelegateUpdateProgessCallback(UpdateDownloadProgress), mediaName, bytesDownloaded);
                return;
            }

            // Ignores reports labelled with another media's name.
            if (mediaName != this.mediaName)
                return;
      
            lock (_lockObject)
            {                          
                // bytesDownloaded is an increment: 500 so far plus a report of 250 gives 750. A
                // total at or below zero is raised to 1. Subscribers receive only this report's
                // increment, not the running total.
                this.BytesDownloaded = this.BytesDownloaded + bytesDownloaded;
                if (BytesDownloaded <= 0)
                    BytesDownloaded = 1;
                Math.Ceiling(Convert.ToDouble((BytesDownloaded * 100)) / TotalBytesToBeDownloaded);        
                //check if event is associated and then call 
                if (OnMediaProgressUpdate != null)
                    OnMediaProgressUpdate(mediaName, bytesDownloaded);
            }
        }
     #endregion

        #region OnCompleted

        /// <summary>
        /// Both arguments are ignored; this runs whenever this media's controller raises
        /// completion.
        /// </summary>
        internal void OnMediaDownloadCompleted(Media downloadCompletedMedia, string argMediaPath)
        {
            // The finished downloaders no longer need the shared resume event.
            foreach (FileDownloader fileDownloader in downloaders)
                DownloadManager.Instance.MediaDownloadController.ResumeDownload -= fileDownloader.Media_OnResumeDownloadMedia;
        }

        #endregion

        /// <summary>
        /// Backing store for MediaType, filled by the constructor from MediaInfo.MEDIATYPE.
        /// </summary>
        public string mediaType
        {
            get;
            set;
        }

        /// <summary>
        /// Looks up a template part named Animation and sets its visibility; if there is no such
        /// part, or it is not a FrameworkElement, nothing changes.
        /// </summary>
        private void progressAninOff(ProgressBar progressBar, Visibility visibility)
        {
            FrameworkElement ele = progressBar.Template.FindName("Animation", progressBar) as FrameworkElement;
            if (ele != null)
            {
                ele.Visibility = visibility;
            }
        }
        #region MediaDownload Exception Handling

        public void OnExceptionOccured(int number, string errorMessage, HttpStatusCode errorStatusCode)
        {
            // Sets the failure flag, which nothing in this class clears.
            ExceptionOccuredInFileDownloader = true;
            if (!IsDownloaded && ExceptionOccuredInFileDownloader)
            {
                int activeDownloads = controller.ActiveDownloadCount;
            }
        }
        #endregion

        /// <summary>
        /// Raises cancel on every subscribed downloader; with no downloaders there is nothing to
        /// cancel.
        /// </summary>
        public void CancelDownloadOnApplicationClose()
        {
            // IsCanceled is set before the event fires, so handlers already see the media as
            // canceled; each downloader was subscribed to this event in AddDownloader.
            IsCanceled = true;
            if (OnCancelMediaDownload != null)
                OnCancelMediaDownload(this);
        }
    }
}
