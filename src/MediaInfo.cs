/*
 * Holds the fixed description of one package to download: its name, version, type, paths, file
 * list with checksums, expected byte total, confirmation response, and whether to install it after
 * download. The constructor sets every value once, and getter-only properties expose them.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion Using Directives

namespace AlsaBex
{
    /// <summary>
    /// One package to download, as read from the release catalogue; its values are fixed once
    /// constructed.
    /// </summary>
    public class MediaInfo
    {
        #region Private Members
        private string mediaName;
        private string mediaVersion;
        private string mediaType;
        private string downloadPath;
        /// <summary>
        /// The caller's list object itself is kept, not a copy, so later changes the caller makes
        /// to it show through URLS.
        /// </summary>
        private List<FileUrlAndChecksum> urls;
        /// <summary>
        /// Taken as given from the caller; nothing here sums it from the file list.
        /// </summary>
        private long totalBytesToBeDownloaded;
        private ConfirmationResponse confResponse;
        private string mediaPath;
        private bool installAfterDownload;
        private DateTime mediaStartTime;
        #endregion

        #region Properties
        public String MEDIANAME { get { return mediaName; } }
        public String MEDIAVERSION { get { return mediaVersion; } }
        public String MEDIATYPE { get { return mediaType; } }
        public String DOWNLOADPATH { get { return downloadPath; } }
        public List<FileUrlAndChecksum> URLS { get { return urls; } }
        public long TOTALBYTESTOBEDOWNLOADED { get { return totalBytesToBeDownloaded; } }
        public ConfirmationResponse CONFRESPONSE { get { return confResponse; } }
        public String MEDIAPATH { get { return mediaPath; } }
        public bool InstallAfterDownload { get { return installAfterDownload; } }
        public DateTime MediaStartTime { get { return mediaStartTime; } }
        #endregion

        #region Constructor
        public MediaInfo(String argMediaName, String argMediaVersion, String argMediaType, String argDownloadPath,
            List<FileUrlAndChecksum> argUrls, long argTotalBytes, ConfirmationResponse argConfResponse, String argMediaPath, bool argInstallAfterDownload)
        {
            mediaName = argMediaName;
            mediaVersion = argMediaVersion;
            mediaType = argMediaType;
            downloadPath = argDownloadPath;
            urls = argUrls;
            totalBytesToBeDownloaded = argTotalBytes;
            confResponse = argConfResponse;
            mediaPath = argMediaPath;
            installAfterDownload = argInstallAfterDownload;
            // Stamped with local time as the object is built, so it records when this object was
            // made rather than when any download begins.
            mediaStartTime = DateTime.Now;
        }
        #endregion
    }
}
