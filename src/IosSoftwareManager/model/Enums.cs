namespace IosSoftwareManager.model
{
    public enum category { iPhone, iPad, iPod }

    /// <summary>Cast to int and used as the download queue keys 0..2.</summary>
    public enum priority { Low = 0, Normal = 1, High = 2 }

    public enum states_check { downloaded, outDate, Closed, downloading, noDownload }

    public enum checkBox_Color { Blue = 0, Red }

    /// <summary>The names go out through the status endpoint.</summary>
    public enum enum_MainDownloadStatus { None, downloading, FilesAreCurrent, SigningWindowClose, NewFilesAvailable }

    public enum enum_BatchWindowStatus { inti, downloading, donwloadFinish }
}
