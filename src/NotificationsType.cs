namespace DBackup
{
    /// <summary>
    /// Kedy sa odosiela notifikačný email
    /// </summary>
    public enum NotificationsType
    {
        /// <summary>
        /// Nikdy
        /// </summary>
        None,

        /// <summary>
        /// Po každom zálohovaní
        /// </summary>
        All,

        /// <summary>
        /// Len keď nastala chyba
        /// </summary>
        Exceptions
    }
}
