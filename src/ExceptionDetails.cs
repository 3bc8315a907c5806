/*
 * Carries the three values of a download failure, read-only after construction: count of downloads
 * not started or interrupted, message and HTTP status.
 */
using System.Net;

namespace AlsaBex
{
    public class ExceptionDetails
    {
        public ExceptionDetails(int notStartedOrInterruptedDownloads, string errorMessage, HttpStatusCode errorStatusCode)
        {
            this.NotStartedOrInterruptedDownloads = notStartedOrInterruptedDownloads;
            this.ErrorMessage = errorMessage;
            this.ErrorStatusCode = errorStatusCode;
        }

        public int NotStartedOrInterruptedDownloads { get; private set; }

        public string ErrorMessage { get; private set; }

        public HttpStatusCode ErrorStatusCode { get; private set; }
    }
}
