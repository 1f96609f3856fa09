/*
 * Sets the named output property to "true" only when the most recently changed installed
 * publication has a title that sorts before "VIDA2013D". Otherwise the property is set to "false".
 */
using System;
using System.Collections;
using alba.core;
using Framework.SqlServer;
using System.Data.SqlClient;

namespace vida.install.eswdl {
  class MoveESWDLFolderOrNot : ITask {

    SqlServerTools mSda = new SqlServerTools();

    public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters) {
      string accessDbConnString = PropertyHelper.GetParameterValue(parameters, "accessserver.connectionstring");
      string outputVariable = PropertyHelper.GetParameterValue(parameters, "output.variable", "false");
      //sql statement
      string sql = "select top 1 PublicationTitle from installedpublication order by changed desc";

      // No row, or a null title, gives null: nothing is installed, so there is nothing to move.
      string publication = mSda.ExecuteScalar2(accessDbConnString, sql) as string;

      // Uses string CompareTo: "VIDA2013C" gives "true", while "VIDA2013D" and "VIDA2014A" give
      // "false".
      if (publication != null && publication.CompareTo("VIDA2013D") < 0) {
        GlobalProperties.AddProperty(outputVariable, "true");
      } else {
        GlobalProperties.AddProperty(outputVariable, "false");
      }


    }

  }
}
