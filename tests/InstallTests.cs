using System;
using System.IO;
using Xunit;

namespace NormeTia.Tests
{
    public class InstallTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config")).Parent.FullName;
        readonly string dll = typeof(Installer1).Assembly.Location;

        string Config => Path.Combine(dir, "config", "config.ini");

        int Install(string uid) => Setup.Main(new[] { "/uid=" + uid, "/targetdir=" + dir, dll });

        public void Dispose()
        {
            Setup.Main(new[] { "/u", dll });
            Directory.Delete(dir, true);
        }

        [Fact]
        public void InstallWritesTheUidIntoConfigIni()
        {
            File.WriteAllText(Config, "a=1\nuid=old\nb=2\n");
            Assert.Equal(0, Install(" 42 "));
            Assert.Equal(string.Join(Environment.NewLine, "a=1", "uid=42", "b=2", ""), File.ReadAllText(Config));
        }

        [Fact]
        public void InstallLeavesConfigIniWithoutUidLineOrWithBlankUid()
        {
            File.WriteAllText(Config, "a=1\n");
            Assert.Equal(0, Install("42"));
            Assert.Equal("a=1" + Environment.NewLine, File.ReadAllText(Config));
            File.WriteAllText(Config, "uid=old\n");
            Assert.Equal(0, Install(" "));
            Assert.Equal("uid=old\n", File.ReadAllText(Config));
        }

        [Fact]
        public void InstallFailsWithoutConfigIni()
        {
            Assert.Equal(1, Install("42"));
        }
    }
}
