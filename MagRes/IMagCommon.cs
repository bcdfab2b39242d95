namespace MagRes
{
    /// <summary>
    /// What the main window tells every page: blocking operations, the drive selection, the drive
    /// list after a scan, and the page being shown or hidden.
    /// </summary>
    public interface IMagCommon
    {
        void RegisterCallback();
        void BlockingOperationStartedNotice(uint featId);
        void BlockingOperationCompletedNotice(uint featId);
        void DriveSelectedNotice(int arrangedIndex);
        void DriveListScanNotice(CLI.UIMPW.UIMPW_DeviceAndFeatInfo drivelist);
        void ShowView(bool alreadyFullScanned);
        void HideView();
        void BlockingOperationToastClosed();
    }
}
