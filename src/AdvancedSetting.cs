namespace DBackup
{
    /// <summary>
    /// Nastavenia zálohovania
    /// </summary>
    public class AdvancedSetting
    {
        /// <summary>
        /// Celý adresár s poslednými zálohami
        /// </summary>
        public string Destination { get; private set; }
        
        /// <summary>
        /// Nastavenia notifikácií
        /// </summary>
        public Notifications Notifications { get; set; }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="AdvancedSetting"/>
        /// </summary>
        /// <param name="destination">Celý adresár s poslednými zálohami</param>
        public AdvancedSetting(string destination)
        {
            // Only the constructors set Destination; the notifications-only constructor leaves it
            // null, which the backup treats as no additional copy.
            this.Destination = destination;
        }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="AdvancedSetting"/>
        /// </summary>
        /// <param name="notifications">Nastavenia notifikácií</param>
        public AdvancedSetting(Notifications notifications)
        {
            // Destination stays null here, so the backup skips copying to a second folder and only
            // uses the notification settings.
            this.Notifications = notifications;
        }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="AdvancedSetting"/>
        /// </summary>
        /// <param name="destination">Celý adresár s poslednými zálohami</param>
        /// <param name="notifications">Nastavenia notifikácií</param>
        public AdvancedSetting(string destination, Notifications notifications)
        {
            // The backup copies to this folder only when it is non-empty and differs from the main
            // destination.
            this.Destination = destination;
            this.Notifications = notifications;
        }
    }
}
