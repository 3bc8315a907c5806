#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

#endregion Using Directives

namespace AlsaBex
{
    /// <summary>
    /// The one shared manager of the download step: it makes a Media for each package, starts it
    /// through the media download controller and reports progress and completion back to the
    /// Downloading window.
    /// </summary>
    public class DownloadManager
    {
        #region Private Members
        private static readonly DownloadManager instance = new DownloadManager();
        private MediaDownloadController mediaDownloadController = new MediaDownloadController();
        private bool isFirstOccurance = true;
        private string downloadServerPath;
        #endregion

        #region Events
        public event EventHandler<DownloadCompletedEventArgs> OnDownloadCompleted;
        public event ProgressDelegate OnProgressUpdate;
        #endregion

        #region Properties
        public static DownloadManager Instance
        {
            get { return instance; }
        }
        public MediaDownloadController MediaDownloadController
        {
            get { return mediaDownloadController; }
        }
        /// <summary>
        /// True until Start has run once.
        /// </summary>
        public bool IsFirstOccurance
        {
            get { return isFirstOccurance; }
        }
        /// <summary>
        /// The window that tells the user when a download fails.
        /// </summary>
        public Window Owner { get; set; }
        #endregion

        /// <summary>
        /// Runs on the UI thread, where each Media control is made.
        /// </summary>
        public void Start(List<MediaInfo> lstMedias, string strDownloadServerPath)
        {
            isFirstOccurance = false;
            downloadServerPath = strDownloadServerPath;
            Logger.WriteToLog("Starting download from " + downloadServerPath);

            foreach (MediaInfo eachMedia in lstMedias)
            {
                Media media = new Media(eachMedia, eachMedia.DOWNLOADPATH, eachMedia.CONFRESPONSE, eachMedia.MEDIAPATH);
                media.OnMediaProgressUpdate += Media_OnMediaProgressUpdate;
                media.Controller.MediaDownloadCompletedWithExceptions += OnMediaDownloadCompletedWithExceptions;
                mediaDownloadController.StartDownload(media);
            }
        }

        private void Media_OnMediaProgressUpdate(string mediaName, long bytesDownloaded)
        {
            if (OnProgressUpdate != null)
            {
                OnProgressUpdate(mediaName, bytesDownloaded);
            }
        }

        public void OnFileDownloadCompleted(Thread downloadThread, string argMediaPath)
        {
            Logger.WriteToLog("File download completed: " + downloadThread.Name);
        }

        public void OnMediaDownloadCompleted(Media downloadCompletedMedia, string argMediaPath)
        {
            downloadCompletedMedia.IsDownloaded = true;
            Logger.WriteToLog("Media download completed: " + downloadCompletedMedia.MediaName);
            if (OnDownloadCompleted != null)
            {
                OnDownloadCompleted(this, new DownloadCompletedEventArgs(downloadCompletedMedia.DownloadPath, DownloadCompletedType.Media,
                    argMediaPath, downloadCompletedMedia.InstallAfterDownload));
            }
        }

        /// <summary>
        /// Raised on a download thread once a file has failed all its attempts and no download is
        /// left; the installer cannot go on without the file.
        /// </summary>
        private void OnMediaDownloadCompletedWithExceptions(Media failedMedia)
        {
            Logger.WriteToLog("Media download failed: " + failedMedia.MediaName + ". " + Constants.SERVER_ERROR);
            Owner.Dispatcher.Invoke((Action)(() =>
            {
                MessageBox.Show(Owner, Constants.SERVER_ERROR, DrataTiaLiteGlobalVariables.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
                Application.Current.Shutdown();
            }));
        }
    }

    /// <summary>
    /// Keeps the Media being downloaded so that the Downloading window can ask about them and stop
    /// them.
    /// </summary>
    public class MediaDownloadController
    {
        private List<Media> medias = new List<Media>();

        /// <summary>
        /// Each FileDownloader subscribes; only the downloaders of the media passed resume.
        /// </summary>
        public event ResumeMediaDownload ResumeDownload;

        public bool IsAnyMediaGettingDownloaded
        {
            get { return medias.Exists(IsGettingDownloaded); }
        }

        public bool IsAnyMediaPaused
        {
            get { return medias.Exists(media => media.IsPaused); }
        }

        internal void StartDownload(Media media)
        {
            medias.Add(media);
            media.OnDownloadStart();
        }

        public void StopPausedAndCurrentMedias()
        {
            foreach (Media media in medias)
            {
                if (IsGettingDownloaded(media) || media.IsPaused)
                {
                    media.CancelDownloadOnApplicationClose();
                }
            }
        }

        private static bool IsGettingDownloaded(Media media)
        {
            return media.IsStarted && !media.IsDownloaded && !media.IsCanceled && !media.IsPaused;
        }
    }
}
