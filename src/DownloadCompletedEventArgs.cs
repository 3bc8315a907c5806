/*
 * Event data for a finished download: a path, the kind of download (only Media is defined), a
 * media path and an optional install-after-download flag, all set once by the constructor and
 * read-only to other classes.
 */
using System;

namespace AlsaBex
{
    public enum DownloadCompletedType { Media }

    public class DownloadCompletedEventArgs : EventArgs
    {
        public string Path { get; private set; }
        public DownloadCompletedType DownloadCompleted { get; private set; }
        public string MediaPath { get; private set; }

        public bool? InstallAfterDownload { get; private set; }

        public DownloadCompletedEventArgs(string path, DownloadCompletedType downloadCompleted, string argMediaPath, bool? bArgInstallAfterDownload)
        {
            Path = path;
            DownloadCompleted = downloadCompleted;
            MediaPath = argMediaPath;
            InstallAfterDownload = bArgInstallAfterDownload;
        }
    }
}
