using System;
using System.IO;
using Welrotix.Foundation.Utilities;
using Xunit;

namespace Welrotix.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void WrittenValuesReadBackAndMissingKeyGivesDefault()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            var ini = new IniFile(path);
            ini.WriteString("Api", "Port", "9000");
            ini.WriteString("Api", "Host", "localhost");
            ini.WriteString("Api", "Port", "9001");
            Assert.Equal("9001", ini.GetString("Api", "Port"));
            Assert.Equal("localhost", ini.GetString("Api", "Host"));
            Assert.Equal("", ini.GetString("Api", "Missing"));
            Assert.Equal("", new IniFile(path + ".none").GetString("Api", "Port"));
        }
    }
}
