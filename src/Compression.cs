namespace DBackup
{
    /// <summary>
    /// Nastavenia komprimácie
    /// </summary>
    public class Compression
    {
        /// <summary>
        /// Typ komprimácie pre vybrané zálohy
        /// </summary>
        public CompressionType CompressionType { get; private set; }

        /// <summary>
        /// Heslo pre zip archív
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="Compression"/>
        /// </summary>
        /// <param name="compressionType">Typ komprimácie pre vybrané zálohy</param>
        public Compression(CompressionType compressionType)
        {
            this.CompressionType = compressionType;
            // Empty means no password switch is passed to 7-Zip. The NetZip branch never reads the
            // password.
            this.Password = string.Empty;
        }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="Compression"/>
        /// </summary>
        /// <param name="compressionType">Typ komprimácie pre vybrané zálohy</param>
        /// <param name="password">Heslo pre zip archív</param>
        public Compression(CompressionType compressionType, string password)
        {
            this.CompressionType = compressionType;
            // A password containing a double quote makes 7-Zip compression fail with a recorded
            // compression error.
            this.Password = password;
        }
    }
}
