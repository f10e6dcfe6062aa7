namespace DBackup
{
    /// <summary>
    /// Typ komprimácie záloh
    /// </summary>
    public enum CompressionType
    {
        /// <summary>
        /// Zip archív cez System.IO.Compression
        /// </summary>
        NetZip,

        /// <summary>
        /// Zip archív cez 7-Zip (Resources/Zip.exe), aj s heslom
        /// </summary>
        SevenZip
    }
}
