/*
 * Runs the file downloads of one media on separate threads, at most two at a time.
 * ControlDownloaders must come first: it wires each FileDownloader's events and creates one
 * unstarted thread per downloader, named by its file URL. StartDownload then starts unstarted
 * threads until two are active. Each completion, failure or stop callback adjusts the active count
 * under the shared lock and removes or replaces the thread; completions and failures then call
 * StartDownload again. When the thread list is empty, StartDownload reports the media, either as
 * completed or as completed with exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Windows;

namespace AlsaBex
{
    public delegate void DelMediaDownloadComplete(Media media, string mediaPath);
    public delegate void ExceptionOccured(int notStartedOrInterruptedDownloads, string errorMessage, HttpStatusCode errorStatusCode);
    public delegate void DelMediaDownloadCompletedWithExceptions(Media media);

    internal class FileDownloadController
    {
        #region Fields
        /// <summary>
        /// Also the initial value of the remaining-download counter below; the start loop in
        /// StartDownload stops at two active threads as well.
        /// </summary>
        private const int NumberOfParallelDownloaders = 2;
        /// <summary>
        /// Files not yet finished. ControlDownloaders sets it to the downloader count, each
        /// completion lowers it, and its value is passed to ExceptionOccured handlers.
        /// </summary>
        private int notStartedOrInterruptedDownloads = NumberOfParallelDownloaders;
        private int _activeDownloadCount;
        /// <summary>
        /// Pending and running threads. A thread leaves the list when its download completes or
        /// fails, so an empty list means the media is done.
        /// </summary>
        List<Thread> threads = new List<Thread>();
        List<FileDownloader> fileDownloaders = new List<FileDownloader>();
        private object _lockObject = new object();
        private Media media;
        /// <summary>
        /// Set by the first StartDownload call that finds no threads, so that path reports the end
        /// of the media at most once.
        /// </summary>
        private bool isMediaEndReported = false;
        #endregion Fields

        #region Events

        public event DelMediaDownloadComplete MediaDownloadCompleted;
        public event ExceptionOccured ExceptionOccured;
        public event DelMediaDownloadCompletedWithExceptions MediaDownloadCompletedWithExceptions;

        #endregion

        #region Constructor

        public FileDownloadController()
        {
        }
        /// <summary>
        /// Clears only the controller's flag; the downloaders keep their own flags.
        /// </summary>
        private void OnDownloadExceptionResolved()
        {
            if (isExceptionOccured)
            {
                isExceptionOccured = false;
            }
        }
        #endregion Constructor

        #region Properties
        public int ActiveDownloadCount
        {
            get
            {
                return this._activeDownloadCount;
            }
        }
        #endregion Properties

        #region Methods

        #region internalMethods
        /// <summary>
        /// Threads are created here but not started; StartDownload starts them. Each thread is
        /// named after its file URL, which OnStopAllDownloads uses to find the downloader again;
        /// with duplicate URLs, the first match is taken.
        /// </summary>
        internal void ControlDownloaders(IList<FileDownloader> fileDownloader, Media media)
        {
            this.media = media;
            this.notStartedOrInterruptedDownloads = fileDownloader.Count;
            for (int i = 0; i < fileDownloader.Count; i++)
            {
                ThreadStart eachThread = new ThreadStart(fileDownloader[i].StartDownload);
                fileDownloader[i].DownloadCompleted += new DelegateDownloadComplete(DownloadController_DownloadCompleted);
                fileDownloader[i].StopAllDownloads += new StopAllDownloads(this.OnStopAllDownloads);
                fileDownloader[i].DownloadCanceled += new Action(this.FileDownloadController_DownloadCanceled);
                fileDownloader[i].ExceptionInFileDownloader += new ExceptionInFileDownloaderDelegate(ClearThreadWithExceptionAndReduceActiveDownloadCount);

                Thread requestThread = new Thread(eachThread) { Name = fileDownloader[i].URLANDCHECKSUM.FILEURL };

                this.threads.Add(requestThread);
            }
            this.fileDownloaders.AddRange(fileDownloader);

        }
        bool isExceptionOccured = false;
        public bool IsExceptionOccured
        {
            get { return isExceptionOccured; }
            // Setting true also flags every downloader; setting false changes only the
            // controller's flag.
            set
            {
                isExceptionOccured = value;
                if (isExceptionOccured)
                {
                    foreach (FileDownloader fileDown in fileDownloaders)
                    {
                        fileDown.IsExceptionOccured = true;
                    }
                }
            }
        }

        /// <summary>
        /// A failed downloader gives up its slot: its thread is dropped for good, the media is
        /// marked as having exceptions, and the next unstarted thread is started.
        /// </summary>
        private void ClearThreadWithExceptionAndReduceActiveDownloadCount(Thread argThread)
        {
            isExceptionOccured = true;
            lock (_lockObject)
            {
                this._activeDownloadCount--;
                RemoveFromInternalPool(argThread);
            }
            StartDownload();
        }

        /// <summary>
        /// With the list empty, the next StartDownload finds no threads and reports the end of the
        /// media.
        /// </summary>
        private void FileDownloadController_DownloadCanceled()
        {
            lock (_lockObject)
            {
                threads.Clear();
            }
        }

        /// <summary>
        /// A started thread cannot be started again, so the failed one is replaced by a fresh
        /// unstarted thread at the same position for a later StartDownload to run. Handlers are
        /// called one by one with BeginInvoke, so this method does not wait for them while holding
        /// the lock.
        /// </summary>
        private void OnStopAllDownloads(Thread thread, string errorMessage, HttpStatusCode errorStatusCode)
        {
            lock (_lockObject)
            {
                this._activeDownloadCount--;

                int index = this.threads.IndexOf(thread);  // Exception Thread
                if (index >= 0)
                {
                    this.threads.Remove(thread);
                    FileDownloader failedDownloader = this.fileDownloaders.Find(downloader => downloader.URLANDCHECKSUM.FILEURL == thread.Name);
                    ThreadStart eachThread = new ThreadStart(failedDownloader.StartDownload);
                    thread = new Thread(eachThread) { Name = thread.Name };
                    this.threads.Insert(index, thread);
                    failedDownloader.IsExceptionOccured = false;
                    isExceptionOccured = true;
                    Delegate[] delegates = this.ExceptionOccured.GetInvocationList();
                    foreach (Delegate dlgate in delegates)
                    {
                        ExceptionOccured onException = (ExceptionOccured)dlgate;
                        onException.BeginInvoke(this.notStartedOrInterruptedDownloads, errorMessage, errorStatusCode, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks an ExceptionDetails passed as object and raises ExceptionOccured synchronously
        /// with its three values.
        /// </summary>
        private void StopDownload(object obj)
        {
            ExceptionDetails exceptionDetails = (ExceptionDetails)obj;
            this.ExceptionOccured(exceptionDetails.NotStartedOrInterruptedDownloads, exceptionDetails.ErrorMessage, exceptionDetails.ErrorStatusCode);
        }

        /// <summary>
        /// After a file finishes, it checks whether any thread remains. If none does and an
        /// exception was flagged, the with-exceptions event is raised directly. Otherwise
        /// StartDownload either starts the next file or reports the media as complete.
        /// </summary>
        private void DownloadController_DownloadCompleted(Thread thread, string argMediaPath)
        {
            lock (_lockObject)
            {
                this._activeDownloadCount--;
                this.notStartedOrInterruptedDownloads--;
            }
            RemoveFromInternalPool(thread);
            if (this.threads.Count == 0)
            {
                if (isExceptionOccured)
                {
                    this.MediaDownloadCompletedWithExceptions(this.media);

                    return;
                }
            }

            StartDownload();
        }

        public void StartDownload()
        {
            int index = 0;
            int currentThreadsCount = 0;
            lock (_lockObject)
            {
                currentThreadsCount = threads.Count;
                // When the last two downloads finish together, both find no thread left; only the
                // first reports the end of the media.
                if (currentThreadsCount == 0)
                {
                    if (isMediaEndReported)
                    {
                        return;
                    }
                    isMediaEndReported = true;
                }
            }

            // At most one of the two end events fires, chosen by isExceptionOccured.
            if (currentThreadsCount == 0 && this.MediaDownloadCompleted != null)
            {
                if (!isExceptionOccured)
                {
                    this.MediaDownloadCompleted(this.media, this.media.MEDIAPATH);
                }
            }

            if (currentThreadsCount == 0 && this.MediaDownloadCompletedWithExceptions != null)
            {
                if (isExceptionOccured)
                {
                    this.MediaDownloadCompletedWithExceptions(this.media);
                }
                return;
            }

            if (currentThreadsCount != 0)
            {
                lock (_lockObject)
                {
                    // Example with five unstarted threads: threads 0 and 1 start, and the loop
                    // breaks at two active. When one finishes and is removed, the next call starts
                    // the next unstarted thread. If two are already active, the loop exits after
                    // its first check.
                    for (int i = 0; i < threads.Count; i++)
                    {
                        Thread thread = threads[i];
                        if (thread.ThreadState == ThreadState.Unstarted)
                        {
                            thread.Start();
                            this._activeDownloadCount++;
                        }
                        if (_activeDownloadCount == 2)
                        {
                            break;
                        }
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first list entry that is the same Thread object; an unknown thread leaves
        /// the list unchanged.
        /// </summary>
        private void RemoveFromInternalPool(Thread DownloadCompletedThread)
        {
            lock (_lockObject)
            {
                foreach (Thread DownloadCompleted in threads)
                {
                    if (DownloadCompleted == DownloadCompletedThread)
                    {
                        threads.Remove(DownloadCompleted);
                        break;
                    }
                }
            }
        }
        #endregion internalMethods

        #endregion Methods
    }
}
