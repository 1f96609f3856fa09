/*
 * Reads the session database connection string from the task parameters, using an empty string
 * when the parameter is absent.
 */
using System.Collections;
using System.Data.SqlClient;
using alba.core;


using Framework.SqlServer;

namespace vida.install.eswdl {
  class GetInstalledESWDLVersion : ITask {
    public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters) {
      string sqlCstring = PropertyHelper.GetParameterValue(parameters, "diagswdlsession.connectionstring", "");
    }
  }
}
