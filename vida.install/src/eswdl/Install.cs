/*
 * Installs update files listed in a content file and records each one in the session database.
 * Each line of the content file names a part, a file, a status and a checksum. For each line the
 * stored procedure UpdateESWDLFile runs first, and then the matching files are changed in the
 * target directory. An obsolete entry deletes the file and its "<id>.xml" companion from the
 * target. Any other status copies both from the source directory, but only when they are not
 * already there.
 */
using System;
using System.Collections;
using alba.core;
using Framework.SqlServer;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using Framework.Utilities;
using Framework.Utilities.FileSystem;
using Framework.Utilities.Logging;

namespace vida.install.eswdl {
  class Install : ITask {
    /// <summary>
    /// One helper instance is shared by every row that Start handles.
    /// </summary>
    SqlServerTools st = new SqlServerTools();

    public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters) {
      string id = string.Empty;
      string xname = string.Empty;
      string filename = string.Empty;
      string status = string.Empty;
      string content = string.Empty;
      string sourceXml = string.Empty;
      string targetXml = string.Empty;
      string sourceFilename = string.Empty;
      string targetFilename = string.Empty;

      string eswdlContentFullPath = PropertyHelper.GetParameterValue(parameters, "eswdl.content.file.fullpath", "");
      string diagswdlSesssionDbConnString = PropertyHelper.GetParameterValue(parameters, "diagswdlsession.connectionstring", "");
      string sourceDir = PropertyHelper.GetParameterValue(parameters, "source.dir", "");
      string targetDir = PropertyHelper.GetParameterValue(parameters, "target.dir", "");

      // The target directory has to exist before any copy into it.
      FileSystemHelper.CreateDirectory(targetDir);
      // The four parameters are built once and then refilled for each line, so the procedure
      // always gets the current row's values.
      SqlParameter[] param = new SqlParameter[4];

      param[0] = new SqlParameter("@partsid", SqlDbType.Char, 16);
      param[1] = new SqlParameter("@Filename", SqlDbType.NVarChar, 500);
      param[2] = new SqlParameter("@Status", SqlDbType.NVarChar, 10);
      param[3] = new SqlParameter("@Checksum", SqlDbType.NVarChar, 255);

      StreamReader sr = System.IO.File.OpenText(eswdlContentFullPath);
      content = sr.ReadToEnd();
      sr.Close();

      // Dropping CR lets both CRLF and LF files split on '\n'. Trim removes the trailing newline,
      // so no empty last line is produced: "A,a.bin,new,x\r\nB,b.bin,obsolete,y\r\n" gives two
      // lines.
      content = content.Replace("\r", "");
      content = content.Trim();
      string[] lines = content.Split('\n');

      foreach (string s in lines) {
        try {
          // A line needs at least four comma-separated fields. Fewer fields throw
          // IndexOutOfRangeException, which the outer catch logs, and the loop then goes on to the
          // next line. Extra fields are ignored.
          string[] values = s.Split(',');
          id = values[0];
          // The companion XML file is named after the id: id "ABC" gives "ABC.xml".
          xname = id + ".xml";
          filename = values[1];
          status = values[2];
          param[0].Value = id;
          param[1].Value = filename;
          param[2].Value = status;
          param[3].Value = values[3];

          // The database row is updated before the file work, so it is still updated when the
          // later copy or delete fails.
          st.ExecuteStoredProcedure(diagswdlSesssionDbConnString, "UpdateESWDLFile", param);

          sourceFilename = Path.Combine(sourceDir, filename);
          targetFilename = Path.Combine(targetDir, filename);
          sourceXml = Path.Combine(sourceDir, xname);
          targetXml = Path.Combine(targetDir, xname);

          // The match is case-insensitive, so "Obsolete" and "OBSOLETE" also remove the files.
          if (status.ToLower().CompareTo("obsolete") == 0) {
            if (File.Exists(targetFilename)) {
              FileSystemHelper.DeleteFile(targetFilename);
              DefaultLogger.WriteInformation("File " + filename + " successfully removed!");
            }

            if (File.Exists(targetXml)) {
              FileSystemHelper.DeleteFile(targetXml);
              DefaultLogger.WriteInformation("File " + xname + " successfully removed!");
            }
          } else {
              try {
                // A file already in the target is kept and is not overwritten.
                if (!File.Exists(targetFilename)) {
                    FileSystemHelper.CopyFile(sourceFilename, targetFilename, false);
                    DefaultLogger.WriteInformation("File " + filename + " successfully installed!");
                }

                if (!File.Exists(targetXml)) {
                    FileSystemHelper.CopyFile(sourceXml, targetXml, false);
                    DefaultLogger.WriteInformation("File " + xname + " successfully installed!");
                }

            } catch (Exception copyEx) {
                // Files already in the target are skipped above, so a failed copy is an error.
                DefaultLogger.WriteError("Failed to install File(s) " + filename + " and " + xname, copyEx);
            }

          }
        } catch (Exception ex) {
          // The log message depends on the status read for the failing line.
          if (status.ToLower() == "obsolete") {
            DefaultLogger.WriteError("Failed to remove File(s) " + filename + " and " + xname, ex);
          } else {
            DefaultLogger.WriteError("Failed to install File(s) " + filename + " and " + xname, ex);
          }

        }
      }
    }
  }
}
