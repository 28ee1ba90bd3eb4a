// Does a setup host's part (InstallUtil or an MSI custom action): mono Setup.exe [/u] [/name=value ...] <assembly>
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NormeTia
{
    /// <summary>
    /// Runs the hooks of installer classes in the assembly named by the last argument. Each
    /// Installer subtype marked RunInstaller(true) is created, given the /name=value arguments as
    /// context parameters, and has its protected hooks called by reflection in order. Any exception
    /// yields its message on stderr and exit code 1.
    /// </summary>
    public static class Setup
    {
        public static int Main(string[] args)
        {
            // Only the exact argument /u selects uninstall; install runs the before, after,
            // committing and committed hooks in that order.
            var hooks = args.Contains("/u") ? new[] { "OnBeforeUninstall", "OnAfterUninstall" }
                : new[] { "OnBeforeInstall", "OnAfterInstall", "OnCommitting", "OnCommitted" };
            try
            {
                foreach (Type type in Assembly.LoadFrom(Path.GetFullPath(args.Last())).GetTypes())
                {
                    var run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (!typeof(Installer).IsAssignableFrom(type) || run == null || !run.RunInstaller)
                        continue;
                    var installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = new InstallContext();
                    // The key is the text between the slash and the first '=', and the value is
                    // the rest, so /uid= 42 gives uid and " 42 "; a later duplicate overwrites an
                    // earlier one.
                    foreach (string arg in args.Where(a => a.StartsWith("/") && a.Contains("=")))
                        installer.Context.Parameters[arg.Substring(1, arg.IndexOf('=') - 1)] = arg.Substring(arg.IndexOf('=') + 1);
                    foreach (string hook in hooks)
                        typeof(Installer).GetMethod(hook, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { new Hashtable() });
                }
                // Also reached when no type qualifies, so finding no installer still returns 0.
                return 0;
            }
            catch (Exception ex)
            {
                // Invoke wraps a hook's exception, so the inner message is the one printed.
                Console.Error.WriteLine((ex.InnerException ?? ex).Message);
                return 1;
            }
        }
    }
}
