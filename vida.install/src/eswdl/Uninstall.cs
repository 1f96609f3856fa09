/*
 * Clears every row from the ESWDL table in the session database and then removes the target
 * directory.
 */
using System.Collections;
using alba.core;
using Framework.SqlServer;
using System.Data.SqlClient;
using Framework.Utilities;
using Framework.Utilities.FileSystem;


namespace vida.install.eswdl {
  class Uninstall : ITask {
    SqlServerTools st = new SqlServerTools();

    public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters) {
      string diagswdlSesssionDbConnString = PropertyHelper.GetParameterValue(parameters, "diagswdlsession.connectionstring", "");
      string targetDir = PropertyHelper.GetParameterValue(parameters, "target.dir", "");
      string sql = "delete from ESWDL ";

      // The rows are deleted first. If this call throws, the directory is left in place.
      st.ExecuteNonQuery(diagswdlSesssionDbConnString, sql);
      FileSystemHelper.DeleteDirectory(targetDir, true);
    }

  }
}
