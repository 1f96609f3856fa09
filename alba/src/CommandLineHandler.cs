using System;
using System.Collections;

namespace alba
{
    public class CommandLineHandler
    {
        private Hashtable mArguments = new Hashtable();
        private string mLastarg = string.Empty;
        public bool HelpRequested = false;

        /// <summary>
        /// Stores a value under the most recent switch and then clears that switch. A value with no
        /// switch before it, and a second value after the same switch, go under the empty key. A
        /// key given again keeps its last value.
        /// </summary>
        private string LastArgValue
        {
            set
            {
                try
                {
                    mArguments[mLastarg] = value;
                    mLastarg = string.Empty;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        private void ProcessCommandLine(string[] args)
        {
            foreach (string arg in args)
            {
                // Switch names are compared with case, so "/Help" does not request help. A switch
                // that is never given a value is not stored.
                if (arg.StartsWith("/"))
                {
                    if (arg == "/help")
                        HelpRequested = true;
                    mLastarg = arg;
                }
                else
                    LastArgValue = arg;
            }
        }

        public string GetValue(string sw)
        {
            try
            {
                // For a switch that is not present, the indexer returns null and ToString throws.
                // The catch turns that into the empty string, so callers never get null.
                return mArguments[sw].ToString();
            }
            catch
            {
                return "";
            }
        }

        public Hashtable ArgumentList
        {
            get
            {
                return mArguments;
            }
        }

        public CommandLineHandler(string[] args)
        {
            ProcessCommandLine(args);
        }
    }
}
