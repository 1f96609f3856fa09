namespace Garderex.Legacy.Link
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;

    class Program
    {
        public static Object RegistryView { get; private set; }

        private static string GetWorkingDirectory()
        {
            string workingDirectory;
            
            // Location is empty when the assembly was loaded from bytes, so the check below
            // rejects that case rather than building a relative path.
            workingDirectory = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location);
            if (string.IsNullOrEmpty(workingDirectory))
            {
                throw new ArgumentException("Unable to get working directory.");
            }

            return workingDirectory;
        }

        static void Main(string[] args)
        {
            string workingDirectory = GetWorkingDirectory();

            // Let's set up the Working directory and what not
            workingDirectory = Path.Combine(workingDirectory, "Frontend.exe");
            ProcessStartInfo start = new ProcessStartInfo();

            // Arguments are joined with single spaces and no quoting is added.
            start.Arguments = args != null && args.Length > 0 ? string.Join(" ", args) : null;
            start.FileName = workingDirectory;
            // The launcher does not wait, so it exits as soon as Frontend.exe starts.
            Process.Start(start);
        }
    }
}
