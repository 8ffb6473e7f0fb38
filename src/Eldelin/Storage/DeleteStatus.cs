namespace Eldelin.Storage
{
    public enum DeleteStatus
    {
        /// <summary>
        /// Zero is success; every other value is a failure reason.
        /// </summary>
        Deleted = 0,
        /// <summary>
        /// Values are explicit so they stay stable whatever order the members are listed in.
        /// </summary>
        FailedNotFound = 1,     // File does not exist
        FailedPermissions = 2,  // User lacks appriopriate permissions to delete the file
        FailedOther = 3,        // Other reason such as file in use by another application
        FailedNotSupported = 4, // This backend does not support deletion
        FailedInUse = 5         // The system indicated the file is being actively used
    }
}
