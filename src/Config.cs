using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace DBackup
{
    /// <summary>
    /// Nastavenia zálohovania zo súboru DBackup.settings
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Pripojenie na SQL Server
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Celý adresár pre zálohy
        /// </summary>
        public string Destination { get; private set; }

        /// <summary>
        /// Názvy zálohovaných databáz
        /// </summary>
        public ObservableCollection<string> Databases { get; private set; }

        /// <summary>
        /// Počet ponechaných záloh, null ponechá všetky
        /// </summary>
        public int? Count { get; set; }

        /// <summary>
        /// Nastavenia komprimácie, null bez komprimácie
        /// </summary>
        public Compression Compression { get; private set; }

        /// <summary>
        /// Rozšírené nastavenia
        /// </summary>
        public AdvancedSetting AdvancedSettings { get; private set; }

        /// <summary>
        /// Chyby, po ktorých zálohovanie pokračovalo
        /// </summary>
        public ObservableCollection<MinorException> MinorExceptions { get; private set; }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="Config"/>
        /// </summary>
        /// <param name="connectionString">Pripojenie na SQL Server</param>
        /// <param name="destination">Celý adresár pre zálohy</param>
        /// <param name="databases">Názvy zálohovaných databáz</param>
        public Config(string connectionString, string destination, ObservableCollection<string> databases)
        {
            this.ConnectionString = connectionString;
            this.Destination = destination;
            this.Databases = databases;
            this.MinorExceptions = new ObservableCollection<MinorException>();
        }

        /// <summary>
        /// Pripojenie na SQL Server so zapnutým asynchrónnym spracovaním
        /// </summary>
        /// <returns>Pripojenie pre <see cref="System.Data.SqlClient.SqlCommand.BeginExecuteNonQuery()"/></returns>
        public string AsyncConnectionString()
        {
            // Trailing semicolons and spaces are trimmed first, so "Data Source=db; " becomes
            // "Data Source=db;Asynchronous Processing=true" with no empty segment.
            return $"{ConnectionString.TrimEnd(';', ' ')};Asynchronous Processing=true";
        }

        /// <summary>
        /// Načíta nastavenia zo súboru a overí ich podľa schémy
        /// </summary>
        /// <param name="path">Celá cesta k súboru s nastaveniami</param>
        /// <returns>Načítané nastavenia</returns>
        /// <exception cref="XmlSchemaValidationException">Súbor nezodpovedá schéme</exception>
        public static Config LoadConfig(string path)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();

            // The resource name is the default namespace plus the folder plus the file name. If
            // the resource is missing, the stream is null and schema loading fails.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DBackup.Resources.DBackup.xsd"))
                schemas.Add(null, XmlReader.Create(stream));

            XDocument document = XDocument.Load(path);
            // With a null handler the first schema error throws XmlSchemaValidationException. The
            // reads below assume the shape the schema enforces.
            document.Validate(schemas, null);

            XElement root = document.Root;
            XElement compression = root.Element("Compression");
            XElement advancedSettings = root.Element("AdvancedSettings");
            XElement notifications = advancedSettings?.Element("Notifications");

            // Databases is dereferenced without a null check, so the element must be present.
            Config config = new Config((string)root.Element("ConnectionString"), (string)root.Element("Destination"), new ObservableCollection<string>(root.Element("Databases").Elements("Database").Select(database => database.Value)));
            // The nullable cast yields null when Count is absent, which keeps all backups. A
            // non-numeric value throws FormatException.
            config.Count = (int?)root.Element("Count");

            if (compression != null)
                config.Compression = new Compression((CompressionType)Enum.Parse(typeof(CompressionType), (string)compression.Attribute("Type")), (string)compression.Attribute("Password") ?? String.Empty);

            if (advancedSettings != null)
            {
                config.AdvancedSettings = new AdvancedSetting((string)advancedSettings.Attribute("Destination"));

                if (notifications != null)
                {
                    // Port and EnableSsl use non-nullable casts, so a missing attribute throws.
                    // Username and Password stay null when absent.
                    config.AdvancedSettings.Notifications = new Notifications((NotificationsType)Enum.Parse(typeof(NotificationsType), (string)notifications.Attribute("Type")), (string)notifications.Attribute("Server"), (int)notifications.Attribute("Port"), (bool)notifications.Attribute("EnableSsl"), (string)notifications.Attribute("From"), (string)notifications.Attribute("To"))
                    {
                        Username = (string)notifications.Attribute("Username"),
                        Password = (string)notifications.Attribute("Password")
                    };
                }
            }

            return config;
        }
    }
}
