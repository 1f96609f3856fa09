/*
 * Turns the raw command-line array into typed run settings for the task runner. The constructor
 * only hands the array to CommandLineHandler, which pairs each "/switch" with the value that
 * follows it. Nothing is read from it until ParseParameters is called. ParseParameters shows usage
 * and stops when help was asked for or no switch value was captured. Otherwise it fills the
 * properties, including a key/value table built from the "/p" string. The properties hold parsed
 * values only after ParseParameters returns true.
 */
using System;
using System.Collections;

namespace alba
{
    class AlbaParameters
    {
        private CommandLineHandler mCmdHandler;
        /// <summary>
        /// Starts at 3, the information level. PrepareArguments always overwrites it, and an absent
        /// or unknown "/loglevel" also yields 3.
        /// </summary>
        private int mLogLevel = 3;
        private string mResetVal = "";
        private string mRemain = "";
        private string mLogFile = "";
        private string mZipPassword;
        private String mTasks = "";
        private String mZipFile;
        private bool mOverrideRun;
        private bool mHaltOnExit;
        private bool mAppendLogFile;
        private bool mExecuteRemain;
        /// <summary>
        /// Created in PrepareArguments, so it stays null until ParseParameters gets past the help
        /// check.
        /// </summary>
        private Hashtable mCommandLineParameters;

        public int LogLevel
        {
            get { return mLogLevel; }
            set { mLogLevel = value; }
        }

        public String ResetVal
        {
            get { return mResetVal; }
            set { mResetVal = value; }
        }

        public String Remain
        {
            get { return mRemain; }
            set { mRemain = value; }
        }

        public bool OverrideRun
        {
            get { return mOverrideRun; }
            set { mOverrideRun = value; }
        }

        public bool HaltOnExit
        {
            get { return mHaltOnExit; }
            set { mHaltOnExit = value; }
        }

        public String LogFile
        {
            get { return mLogFile; }
            set { mLogFile = value;}
        } 
	
        public bool AppendLogFile
        {
            get {return mAppendLogFile;}
            set { mAppendLogFile = value;}
        }

        public bool ExecuteRemain
        {
            get { return mExecuteRemain; }
            set { mExecuteRemain = value; }
        }

        public String ZipPassword
        {
            get { return mZipPassword; }
            set { mZipPassword = value; }
        } 

        public String ZipFile
        {
            get { return mZipFile; }
            set {mZipFile = value;}
        }

        public Hashtable CommandLineParameters
        {
            get { return mCommandLineParameters; }
        }

        public String Tasks
        {
            get { return mTasks; }
            set { mTasks = value; }
        }

        public AlbaParameters(String[] args)
        {
            mCmdHandler = new CommandLineHandler(args);
        }

        /// <summary>
        /// Matches case-sensitively: only exactly "true" or "yes" give true, so "True" or "YES"
        /// fall through. Every other value, including "" from an absent switch, returns Default.
        /// </summary>
        bool StringToBool(String val, bool Default)
        {
            switch (val)
            {
                case "true":
                    return true;
                case "yes":
                    return true;
                default:
                    return Default;
            }

        }

        /// <summary>
        /// Accepts a digit or a level name in any case, since the input is upper-cased first:
        /// "debug" gives 4 and "Warning" gives 2. Any other text, including "" from an absent
        /// switch, gives 3.
        /// </summary>
        int LogLevelToInt(String loglevel)
        {
            switch (loglevel.ToUpper())
            {
                case "1":
                    return 1;
                case "2":
                    return 2;
                case "3":
                    return 3;
                case "4":
                    return 4;
                case "INFORMATION":
                    return 3;
                case "DEBUG":
                    return 4;
                case "WARNING":
                    return 2;
                case "ERROR":
                    return 1;
                default:
                    return 3;
            }
        }

        private bool ArgumentsOk()
        {
            // A switch stores nothing until a value follows it, so "alba /tasks" alone leaves the
            // argument list empty and prints usage. "/help" anywhere sets HelpRequested whatever
            // the other arguments are.
            if (mCmdHandler.HelpRequested || mCmdHandler.ArgumentList.Count == 0)
            {
                Console.WriteLine("");
                Console.WriteLine("alba {i}|(/tasks {a} [/overriderun {b}] [/p {c}] [/log {d}] [/loglevel {e}] [/reset {f}] [/haltonexit {g}] [/remain {h}])");
                Console.WriteLine("{a} - full path to the tasks xml file you'd like to run. Required.");
                Console.WriteLine("{b} - [true|false]. If true then all run attributes set on the tasks in the task xml file will be ignored and each task in the file will be run. Optional");
                Console.WriteLine("{c} - List of user defined parameters. Parameters separated by ;.Syntax: param=value;. Optional");
                Console.WriteLine("{d} - Full path to the logfile. Default value = current path\\taskrunner_[date].txt Optional.");
                Console.WriteLine("{e} - Log level [DEBUG|INFORMATION|WARNING|ERROR]. Default = INFORMATION. Optional");
                Console.WriteLine("{f} - Reset run property for a specific file to true. Default=false. Optional");
                Console.WriteLine("{g} - Halt on exit [true|false]. If set to true you'll need to press enter before the program exits. Default=false. Optional");
                Console.WriteLine("{h} - Sets if remaining files shall be created for failed tasks [true|false]. Optional");
                Console.WriteLine("{i} - Run an .alba file with predefined set of parameters. Optional");
                Console.WriteLine("{v} - Where to display log entries. [CONSOLE|FORM] Default=CONSOLE. Optional");
                return false;
            }
            else
                return true;

        }

        /// <summary>
        /// Must run after mCommandLineParameters is created, which PrepareArguments does just
        /// before the call.
        /// </summary>
        private void GetCommandLineParameters()
        {
            string parameters = mCmdHandler.GetValue("/p");
            if (parameters.Length > 0)
            {
                // Empty pieces, such as the one after a trailing ";", contain no "=" and are
                // dropped by the check below.
                String[] split = parameters.Split(';');
                foreach (String s in split)
                {
                    int a = s.IndexOf("=");
                    if (a > -1)
                    {
                        // Splits at the first "=", so "path=a=b" stores key "path" with value
                        // "a=b". Nothing is trimmed, so keys and values keep any surrounding
                        // spaces.
                        String hashkey = s.Substring(0, a);
                        String hashval = s.Substring(a + 1);
                        // When the same key appears twice in "/p", the last value wins.
                        mCommandLineParameters[hashkey] = hashval;
                    }
                }
            }
        }

        public bool ParseParameters()
        {
            // The && short-circuits, so PrepareArguments is skipped when usage was shown, and no
            // property is filled.
            return (ArgumentsOk() == true && PrepareArguments() == true);
        }

        private bool PrepareArguments()
        {
            // A fresh table is made on each call, so calling ParseParameters again drops the
            // previous "/p" pairs.
            mCommandLineParameters = new Hashtable();
            GetCommandLineParameters();

    
            // Switch names are looked up exactly as typed, so "/LogLevel" is not found, yields ""
            // and therefore level 3.
            LogLevel = LogLevelToInt(mCmdHandler.GetValue("/loglevel"));

            ResetVal = mCmdHandler.GetValue("/reset");
            Remain = mCmdHandler.GetValue("/remain");

            OverrideRun = StringToBool(mCmdHandler.GetValue("/overriderun"), false);

            HaltOnExit = StringToBool(mCmdHandler.GetValue("/haltonexit"), false);

            LogFile = mCmdHandler.GetValue("/log");

            mAppendLogFile = StringToBool(mCmdHandler.GetValue("/appendlog"), false);
			
            Tasks = mCmdHandler.GetValue("/tasks");

            // Only "/tasks" is required; every other switch falls back to "" or false when
            // missing.
            if (Tasks.Length == 0)
            {
                Console.WriteLine("Required parameter /tasks is missing.");
                return false;
            }
            else
                return true;

        }
    }
}
