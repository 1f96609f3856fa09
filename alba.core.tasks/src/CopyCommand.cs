/*
 * Copies a source path into a destination directory: it creates the destination, then builds a
 * copy command line and runs it through the CommandLine task with the caller's properties.
 */
using System;

using Framework.Utilities.Logging;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
    /// <summary>
    /// Starts simple copy command
    /// </summary>
    public class CopyCommand : ITask
    {



        public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
        {
            string command = string.Empty;

            string dst = parameters["dst"].ToString();


            // create destination
            FileSystemHelper.CreateDirectory(dst);

            // Double quotes are stripped from both paths before each is wrapped in quotes, so each
            // path stays one quoted argument.
            command = @"copy """ + parameters["src"].ToString().Replace("\"", string.Empty) + @""" """ + dst.Replace("\"", string.Empty) + @"""";
            ITask tsk = new CommandLine();
            System.Collections.Hashtable hashtbl = new System.Collections.Hashtable();
            hashtbl.Add("useCmdExe", "true");
            hashtbl.Add("arguments", command);
            tsk.Start(properties, hashtbl);

        }

    }
}
