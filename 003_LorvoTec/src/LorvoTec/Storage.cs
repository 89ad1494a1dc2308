namespace LorvoTec
{
    /// <summary>
    /// Availability of storage
    /// </summary>
    public enum StorageState
    {
        /// <summary>
        /// OK is the zero value, so an unset StorageState reads as OK.
        /// </summary>
        OK,                 // OK
        Wait,               // waiting for storage callback
        NoStorageError,     // error getting storage
        NoStorage           // storage not available
    }
}
