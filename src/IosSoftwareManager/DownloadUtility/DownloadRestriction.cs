namespace IosSoftwareManager.DownloadUtility
{
    /// <summary>
    /// Limits for one download. mMaxBandwidth is in MB per second, 0 for no limit. The time
    /// window is "HH:mm" to "HH:mm"; empty means any time.
    /// </summary>
    public class DownloadRestriction
    {
        public int mMaxBandwidth;
        public string DownloadTimeFrom;
        public string DownloadTimeTo;
    }
}
