/*
 * Tests Config.LoadConfig by writing a settings document to a temporary file and loading it. The
 * tests cover parsed values, the null defaults of optional sections, rejection by the embedded
 * schema, and the DBackup.settings file found in the test base directory.
 */
using System;
using System.IO;
using System.Xml.Schema;
using Xunit;

namespace DBackup.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Wraps the given body in fixed required elements (a connection string, a destination and
        /// the databases First and Second), so each test supplies only the optional elements.
        /// </summary>
        private static Config Load(string body)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, $"<Config><ConnectionString>Data Source=db;Integrated Security=True</ConnectionString><Destination>C:\\Backup</Destination><Databases><Database>First</Database><Database>Second</Database></Databases>{body}</Config>");

            try
            {
                return Config.LoadConfig(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FullFileLoadsEveryValue()
        {
            Config config = Load("<Count>7</Count><Compression Type=\"SevenZip\" Password=\"secret\"/><AdvancedSettings Destination=\"D:\\Copy\"><Notifications Type=\"Exceptions\" Server=\"smtp.local\" Port=\"587\" EnableSsl=\"true\" Username=\"user\" Password=\"pass\" From=\"a@x\" To=\"b@y,c@z\"/></AdvancedSettings>");

            Assert.Equal(new[] { "First", "Second" }, config.Databases);
            Assert.Equal("C:\\Backup", config.Destination);
            Assert.Equal(7, config.Count);
            Assert.Equal(CompressionType.SevenZip, config.Compression.CompressionType);
            Assert.Equal("secret", config.Compression.Password);
            Assert.Equal("D:\\Copy", config.AdvancedSettings.Destination);
            Assert.Empty(config.MinorExceptions);
            // The stored string has no trailing ';', so AsyncConnectionString adds exactly one
            // separator before the Asynchronous Processing option.
            Assert.Equal("Data Source=db;Integrated Security=True;Asynchronous Processing=true", config.AsyncConnectionString());

            Notifications notifications = config.AdvancedSettings.Notifications;
            Assert.Equal(NotificationsType.Exceptions, notifications.NotificationsType);
            Assert.Equal(new object[] { "smtp.local", 587, true, "user", "pass", "a@x", "b@y,c@z" }, new object[] { notifications.Server, notifications.Port, notifications.EnableSsl, notifications.Username, notifications.Password, notifications.From, notifications.To });
        }

        [Fact]
        public void RequiredPartsOnlyLeaveOptionalValuesNull()
        {
            Config config = Load("");

            // Each of these stays null because LoadConfig sets it only when the matching element
            // exists.
            Assert.Null(config.Count);
            Assert.Null(config.Compression);
            Assert.Null(config.AdvancedSettings);
        }

        [Fact]
        public void FileThatBreaksSchemaThrowsValidationException()
        {
            // "Rar" is not a CompressionType member, so Validate throws the schema exception
            // before Enum.Parse is reached.
            Assert.Throws<XmlSchemaValidationException>(() => Load("<Compression Type=\"Rar\"/>"));
        }

        [Fact]
        public void ShippedSampleIsValid()
        {
            // Passes only when a DBackup.settings file with at least one database sits in the test
            // base directory.
            Assert.NotEmpty(Config.LoadConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBackup.settings")).Databases);
        }
    }
}
