/*
 * Entry point that prints the program's version and the executable's last-write date, then parses
 * the arguments. Only when parsing succeeds does it pass every setting to AlbaStart.StartAlba.
 */
using System;
using alba.core;

namespace alba
{ 
    class Program
    {
        [STAThread]	
        static void Main(string[] args)
        {
            WriteAssemblyInfo();
            AlbaParameters Parameters = new AlbaParameters(args);

            // On false, the usage text or the missing "/tasks" message has already been printed,
            // and Main just returns.
            if(Parameters.ParseParameters() == true)
            {
                AlbaStart Alba = new AlbaStart();
                Alba.StartAlba(Parameters.ZipFile, Parameters.ZipPassword, Parameters.Tasks, Parameters.LogFile, Parameters.AppendLogFile, Parameters.OverrideRun,
                    Parameters.LogLevel, Parameters.HaltOnExit, Parameters.CommandLineParameters, Parameters.ExecuteRemain, Parameters.ResetVal, Parameters.Remain);
            }
        }
	  
        static void WriteAssemblyInfo()
        {
            System.Reflection.AssemblyName assName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            String strLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The date shown is the assembly file's last modification time, formatted as
            // year-month-day.
            DateTime dtm = new System.IO.FileInfo(strLocation).LastWriteTime;
            Console.WriteLine("alba version " + assName.Version.ToString() + ", Date: " + dtm.ToString("yyyy-MM-dd"));
        }     

    }   

}
