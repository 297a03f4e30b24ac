/*
 * Holds a shared static total download percentage and a report status enum.
 */
namespace IosSoftwareManager.model
{
    class model_downloadReport
    {
        public static double TotalDownloadPercentage = 0.0;
        /// <summary>
        /// Values are numbered 0 to 3 explicitly, so casts to and from int stay fixed.
        /// </summary>
        public enum reportStatus { FileMissing = 0, UpToDate = 1, InProgress = 2, noStatus = 3 };
    }
}
