using System;
using System.Collections;
using System.Data.SqlClient;
using alba.core;
using Framework.SqlServer;


namespace vida.install.utilities {
  public class GetInstalledSQLVersion : ITask {

    SqlServerTools mSda = new SqlServerTools();
    public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters) {
      string connectionString = PropertyHelper.GetParameterValue(parameters, "connectionstring");
      string sql = PropertyHelper.GetParameterValue(parameters, "sql");
      string outputVariable = PropertyHelper.GetParameterValue(parameters, "output.variable");

      // The cast assumes the query returns a string, such as SERVERPROPERTY('ProductVersion'); the
      // StartsWith checks below need a plain version number, not the full @@VERSION text.
      string sqlVersion = (string)mSda.ExecuteScalar2(connectionString, sql);
      
      /**
      @@VERSION --> SqlServer version has inner version info mapping
      --------------------------------------------------------------------------------------------------------------------------------------------------------------
      Microsoft SQL Server 2005 - 9.00.4053.00 (Intel X86)
              Feb  9 2007 22:47:07                        
              Copyright (c) 1988-2005 Microsoft Corporation
              Express Edition on Windows NT 5.1 (Build 2600: Service Pack 2)

      Microsoft SQL Server 2008 - 10.0.2734.0 (Intel X86) 
               Feb 19 2010 07:48:55   
               Copyright (c) 1988-2008 Microsoft Corporation
               Express Edition on Windows NT 5.1 <X86> (Build 2600: Service Pack 3)
    

      Microsoft SQL Server 2012 - 11.0.2100.60 (X64) 
              Oct 19 2012 13:38:57 
              Copyright (c) Microsoft Corporation
              Express Edition (64-bit) on Windows NT 6.2 <X64> (Build 9200: ) (Hypervisor)
      */


      if (sqlVersion.StartsWith("9.")) {
        sqlVersion = "2005";
      }else if (sqlVersion.StartsWith("10.")) {
        sqlVersion = "2008";
      } else if (sqlVersion.StartsWith("11.")) {
        sqlVersion = "2012";
      }

      GlobalProperties.AddProperty(outputVariable, sqlVersion);
    }
  }
}
