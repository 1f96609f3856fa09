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

        /// <summary>
        /// Quotes one argument. A quote in it, and the backslashes before a quote or before the
        /// closing quote, are escaped, so the frontend receives the value as it is.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string quoted = System.Text.RegularExpressions.Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            return "\"" + System.Text.RegularExpressions.Regex.Replace(quoted, "(\\\\+)$", "$1$1") + "\"";
        }

        static void Main(string[] args)
        {
            string workingDirectory = GetWorkingDirectory();

            // Frontend.exe lies in the launcher's own folder
            string frontendPath = Path.Combine(workingDirectory, "Frontend.exe");
            ProcessStartInfo start = new ProcessStartInfo();

            // Arguments are quoted and joined with single spaces, so one with spaces reaches the
            // frontend as one argument.
            start.Arguments = args != null && args.Length > 0 ? string.Join(" ", args.Select(QuoteArgument)) : null;
            start.FileName = frontendPath;
            // The launcher does not wait, so it exits as soon as Frontend.exe starts.
            Process.Start(start);
        }
    }
}
