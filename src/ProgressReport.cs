namespace DBackup
{
    /// <summary>
    /// Stav zálohovania pre jeden progress bar
    /// </summary>
    public class ProgressReport
    {
        /// <summary>
        /// Názov progress baru
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Nové maximum progress baru, null ponechá súčasné
        /// </summary>
        public double? Maximum { get; private set; }

        /// <summary>
        /// Text k progress baru
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="ProgressReport"/>
        /// </summary>
        /// <param name="name">Názov progress baru</param>
        /// <param name="text">Text k progress baru</param>
        public ProgressReport(string name, string text)
        {
            // Maximum stays null here, so the receiver keeps the bar's current maximum and changes
            // only the text.
            this.Name = name;
            this.Text = text;
        }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="ProgressReport"/>
        /// </summary>
        /// <param name="name">Názov progress baru</param>
        /// <param name="maximum">Nové maximum progress baru</param>
        /// <param name="text">Text k progress baru</param>
        public ProgressReport(string name, double? maximum, string text)
        {
            this.Name = name;
            // A null maximum behaves like the two-argument constructor.
            this.Maximum = maximum;
            this.Text = text;
        }
    }
}
