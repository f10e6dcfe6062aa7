namespace DBackup
{
    /// <summary>
    /// Chyba, po ktorej zálohovanie pokračuje
    /// </summary>
    public class MinorException
    {
        /// <summary>
        /// Krok, v ktorom chyba nastala ("Compression", "Additional")
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Popis chyby
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="MinorException"/>
        /// </summary>
        /// <param name="message">Popis chyby</param>
        public MinorException(string message)
        {
            // Type is not set here, so it stays null until the caller assigns the step name, such
            // as "Compression".
            this.Message = message;
        }
    }
}
