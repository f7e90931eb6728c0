/*
 * Checks four foundation utilities on their own: the INI file reader and writer against a
 * throwaway temp file, the Firebird connection factory against a local server and against invalid
 * settings, the logger's level filter, and the hashing helpers against fixed digests. The test
 * classes share no state. Only the Firebird tests need a reachable database matching the settings
 * built by TestDatabase.
 */
using System;
using System.IO;
using Welrotix.Foundation.Data;
using Welrotix.Foundation.Data.Firebird;
using Welrotix.Foundation.Utilities;
using Xunit;

namespace Welrotix.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void WrittenValuesReadBackAndMissingKeyGivesDefault()
        {
            // A new GUID names the file, so parallel or repeated runs never read each other's
            // values. The file does not exist until the first write.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            var ini = new IniFile(path);
            ini.WriteString("Api", "Port", "9000");
            ini.WriteString("Api", "Host", "localhost");
            ini.WriteString("Other", "Port", "1");
            // Writing an existing key again replaces its value, so "9001" is expected below. A key
            // of the same name in another section ("Other") stays separate.
            ini.WriteString("Api", "Port", "9001");
            Assert.Equal("9001", ini.GetString("Api", "Port"));
            Assert.Equal("localhost", ini.GetString("Api", "Host"));
            Assert.Equal("1", ini.GetString("Other", "Port"));
            // A key that was never written reads back as an empty string, not null.
            Assert.Equal("", ini.GetString("Api", "Missing"));
            // Reading from a file that does not exist also gives the empty default, not an
            // exception.
            Assert.Equal("", new IniFile(path + ".none").GetString("Api", "Port"));
        }
    }

    public class FirebirdConnectionFactoryTests
    {
        /// <summary>
        /// Each call builds a new settings object, so a test can change a copy without affecting
        /// the other tests.
        /// </summary>
        internal static FirebirdDbConnectionSettings TestDatabase() => new FirebirdDbConnectionSettings
        {
            ServerIp = "localhost",
            ServerPort = "3050",
            UserName = "WELROTIX",
            UserPassword = "welrotix",
            DatabaseCompletePath = "/var/lib/firebird/3.0/data/welrotix.fdb",
            ServerType = FirebirdDbServerType.Standard
        };

        [Fact]
        public void FactoredConnectionOpensAndQueries()
        {
            using (var connection = FirebirdConnectionFactory.Factor(TestDatabase()))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // RDB$DATABASE is Firebird's one-row system table, so the query returns exactly
                // one value, 2.
                command.CommandText = "select 1 + 1 from RDB$DATABASE";
                Assert.Equal(2, Convert.ToInt32(command.ExecuteScalar()));
            }
        }

        [Fact]
        public void InvalidSettingsThrowBeforeAnyConnectionExists()
        {
            // Each invalid case changes just one setting of otherwise valid settings, so the
            // expected exception can only come from that setting.
            var missingPath = TestDatabase();
            missingPath.DatabaseCompletePath = "";
            // The exception is expected from Factor itself, before Open is ever called, so
            // validation happens while the connection is being built.
            Assert.Throws<RequiredDatabaseSettingsNotSetException>(() => FirebirdConnectionFactory.Factor(missingPath));

            var embedded = TestDatabase();
            embedded.ServerType = FirebirdDbServerType.Embedded;
            Assert.Throws<DatabaseServerTypeNotSupportedException>(() => FirebirdConnectionFactory.Factor(embedded));
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void WritesAtChosenLevelAndDropsLowerOnes()
        {
            // The trailing separator matters, because the log path below is built by plain
            // concatenation of folder and file name.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            // With the level set to 2, the test requires the warning to be written and the info
            // message to be dropped.
            Tools.Logger.Logger.Init(typeof(LoggerTests), folder, "test.log", 2);
            Tools.Logger.Logger.Instance.Warn("kept warning");
            Tools.Logger.Logger.Instance.Info("dropped info");
            // Flushing makes the appenders write out what they buffered before the file is read.
            log4net.LogManager.Flush(1000);

            string written;
            // FileShare.ReadWrite lets the file be opened while the logger may still hold it open
            // for writing.
            using (var stream = new FileStream(folder + "test.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                written = new StreamReader(stream).ReadToEnd();
            // Pins the written line layout: level padded in brackets, logger type's full name,
            // then the message.
            Assert.Contains("[WARN ] Welrotix.Tests.LoggerTests - kept warning", written);
            Assert.DoesNotContain("dropped info", written);
        }
    }

    public class HashingTests
    {
        [Fact]
        public void DigestsMatchKnownValues()
        {
            // Fixed expected digests for "abc": MD5 as upper-case hex, the SHA digests as Base64.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hashing.Md5Hash("abc"));
            Assert.Equal("mRmN/EjgNMZjVhg/hU6zIvYHwd0=", Hashing.Sha1("abc", "salt"));
            // A salt of a single space must give the same digest as calling Sha1 with no salt.
            Assert.Equal(Hashing.Sha1("abc"), Hashing.Sha1("abc", " "));
            Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", Hashing.Sha256("abc"));
            Assert.Equal("3a81oZNherrMQXNJriBBMRLm+k6JqX6iCp7u5ktV05ohkpkqJ0/BqDa6PCOj/uu9RU1EI2Q86A4qmslPpUyknw==", Hashing.Sha512("abc"));
        }
    }
}
