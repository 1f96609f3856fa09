using System;
using System.Collections;
using alba.core;
using Framework.SqlServer;
using System.Data.SqlClient;

namespace vida.install.eswdl {
  class RestoreESWDLOrNot : ITask {
    SqlServerTools mSda = new SqlServerTools();

    public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters) {
      string accessDbConnString = PropertyHelper.GetParameterValue(parameters, "accessserver.connectionstring");
      string outputVariable = PropertyHelper.GetParameterValue(parameters, "output.variable", "false");
      //sql statement
      string sql = "select top 1 PublicationTitle from installedpublication order by changed desc";
      // Takes the publication with the most recent changed time. The comparison is ordinal by
      // string, so "VIDA2013C" and any later title set the flag to "true". No row, or a null
      // title, gives null and "false": there is nothing to restore.
      string publication = mSda.ExecuteScalar2(accessDbConnString, sql) as string;

      if (publication == null || publication.CompareTo("VIDA2013C") < 0) {
        GlobalProperties.AddProperty(outputVariable, "false");
      } else {
        GlobalProperties.AddProperty(outputVariable, "true");
      }
    }
  }
}
