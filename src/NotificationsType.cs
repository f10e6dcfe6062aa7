namespace DBackup
{
    /// <summary>
    /// Kedy sa odosiela notifikačný email
    /// </summary>
    public enum NotificationsType
    {
        /// <summary>
        /// Bez notifikácie o dokončenom zálohovaní (zlyhanie alebo zrušenie sa odošle)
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
