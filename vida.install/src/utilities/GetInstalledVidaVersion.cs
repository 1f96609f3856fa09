/*
 * Reads the title of the most recently changed installed publication. It stores that title in
 * GlobalProperties under the property name given by output.variable.
 */
using System.Collections;
using System.Data.SqlClient;
using alba.core;
using Framework.SqlServer;


namespace vida.install.utilities {
  public class GetInstalledVidaVersion : ITask {

    SqlServerTools mSda = new SqlServerTools();
    public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters) {
      string accessDbConnString = PropertyHelper.GetParameterValue(parameters, "accessserver.connectionstring");
      string outputVariable = PropertyHelper.GetParameterValue(parameters, "output.variable");
      //sql statement
      string sql = "select top 1 PublicationTitle from installedpublication order by changed desc";
      // The direct cast throws InvalidCastException if the query result is anything other than a
      // string or null.
      string VidaPublication = (string)mSda.ExecuteScalar2(accessDbConnString, sql);
      GlobalProperties.AddProperty(outputVariable, VidaPublication);
    }
  }
}
