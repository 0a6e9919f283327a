// Stand-in for installutil: Mono's installutil.exe calls Install even for /u and gives installers no
// Context. `InstallUtil [/u] <assembly>` creates each public [RunInstaller(true)] Installer of the
// assembly, hands it the assembly's path as "assemblypath" and runs the install or uninstall steps.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

static class InstallUtil
{
    static void Main(string[] args)
    {
        var uninstall = args[0] == "/u";
        var path = Path.GetFullPath(args[args.Length - 1]);
        var steps = uninstall ? new[] { "Uninstall" } : new[] { "OnBeforeInstall", "Install", "OnAfterInstall", "Commit" };
        foreach (var type in Assembly.LoadFrom(path).GetExportedTypes())
        {
            var run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (!typeof(Installer).IsAssignableFrom(type) || run == null || !run.RunInstaller) continue;
            var installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext();
            installer.Context.Parameters["assemblypath"] = path;
            var savedState = new Hashtable();
            foreach (var step in steps)
            {
                Console.WriteLine(type.Name + "." + step);
                // Mono's Installer.Install does not raise OnBeforeInstall and OnAfterInstall itself.
                type.GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(installer, new object[] { savedState });
            }
        }
    }
}
