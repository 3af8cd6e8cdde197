namespace IXBERO.Storage
{
    /// <summary>
    /// The problem met by the last storage write, polled by StorageChecker.
    /// </summary>
    public enum StorageWarning
    {
        None,

        /// <summary>The storage folder could not be created (no rights, or its path is taken), so nothing is saved.</summary>
        CreateDirectoryUnauthorizedException,

        /// <summary>The disk had no room left for the file.</summary>
        DiskFull,

        /// <summary>The file could not be written for another reason.</summary>
        WriteFailed
    }
}
