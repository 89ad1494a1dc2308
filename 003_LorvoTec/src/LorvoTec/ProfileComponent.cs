namespace LorvoTec
{
    /// <summary>
    /// Inactive is the zero value, so it is the default state.
    /// </summary>
    public enum ProfileState
    {
        // can't access
        Inactive,
        // request queued, doing nothing
        OK,
        // request queued, but need user to log in (requires UI access)
        LogIn,
        // request queued, http connection problem etc.
        Error,
        // queue item failed
        NotAvailable
    }
}
