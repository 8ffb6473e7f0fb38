namespace Eldelin.Storage
{
    public enum DeletePreviewStatus
    {
        /// <summary>
        /// Zero means the file and any listed related files can be deleted.
        /// </summary>
        Ok = 0,
        NotFound,    // File does not exist
        NotSupported // This media file is not removable
    }
}
