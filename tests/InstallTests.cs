/*
 * Runs Setup.Main against the test assembly's own installers in a fresh temporary folder with an
 * empty config subfolder. The tests check how the uid parameter rewrites config/config.ini and how
 * the monitor process is started, replaced and stopped. Each test ends by uninstalling and
 * deleting the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace NormeTia.Tests
{
    public class InstallTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config")).Parent.FullName;
        readonly string dll = typeof(Installer1).Assembly.Location;

        string Config => Path.Combine(dir, "config", "config.ini");

        int Install(string uid) => Setup.Main(new[] { "/uid=" + uid, "/targetdir=" + dir, dll });

        static Process[] Monitors() => Process.GetProcessesByName("WelneLixPrintServiceMonitor");

        /// <summary>
        /// Checks up to 100 times, 50 ms apart (about five seconds), then returns the result of one
        /// last check.
        /// </summary>
        static bool Poll(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
            return done();
        }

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
            // The uid is trimmed, and the lines are rewritten with Environment.NewLine, including
            // a trailing one.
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
            // A blank uid leaves the file untouched, down to its original \n ending.
            Assert.Equal("uid=old\n", File.ReadAllText(Config));
        }

        [Fact]
        public void InstallFailsWithoutConfigIni()
        {
            Assert.Equal(1, Install("42"));
        }

        [Fact]
        public void InstallStartsTheMonitorInTheFolderOfTheAssembly()
        {
            Directory.SetCurrentDirectory(dir);
            Assert.Equal(0, Install(""));
            Assert.True(Poll(() => Monitors().Length == 1));
            // /proc/<pid>/cwd links to the monitor's working directory. With the test's current
            // directory set elsewhere, finding NormeTia.dll there shows the monitor runs beside
            // the assembly.
            Assert.True(File.Exists("/proc/" + Monitors()[0].Id + "/cwd/NormeTia.dll"));
        }

        [Fact]
        public void SecondInstallReplacesTheRunningMonitor()
        {
            Install("");
            Assert.True(Poll(() => Monitors().Length == 1));
            int first = Monitors()[0].Id;
            Install("");
            // A new process id distinguishes a replacement from the first monitor still running.
            Assert.True(Poll(() => Monitors().Length == 1 && Monitors()[0].Id != first));
        }

        [Fact]
        public void UninstallLeavesNoMonitorRunning()
        {
            Install("");
            Assert.True(Poll(() => Monitors().Length == 1));
            Setup.Main(new[] { "/u", dll });
            Assert.True(Poll(() => Monitors().Length == 0));
        }
    }
}
