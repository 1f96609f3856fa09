/*
 * Holds a package's file path, a name taken from that path, and a table of string parameters that
 * RunPackages.RunPackage copies into the package's variables before running it.
 */
using System;

using System.Collections.Generic;


using System.Collections;

using System.IO;



namespace Framework.SqlServer

{
    public class DTSPackage

    {

        // Variables with the DTS package
        public String 
            PackageName=String.Empty,
            FileName=String.Empty;


        //Parameters
        private Hashtable mParametersByName;

        public Hashtable Parameters
        {

            get
            {
                return mParametersByName;
            }
        }

        public DTSPackage(string filename)
        {

            string name=String.Empty;

            FileName=filename;
            
            name = Path.GetFileName(FileName);



            // The name is cut at the first dot, so "C:\pkgs\Load.Sales.dtsx" gives PackageName
            // "Load"; a name with no dot is kept whole.
            int indx=name.IndexOf(".");

            if (indx > -1)

                name = name.Substring(0, indx);



            this.PackageName = name;



            // Initialize Parameters

            mParametersByName = new Hashtable();

        }

        public void SetParameterValue(String parameterName, String newValue)

        {

            // Removing first turns Add into an overwrite; Hashtable keys are case-sensitive here,
            // so "Region" and "REGION" are separate entries.
            mParametersByName.Remove(parameterName);

            mParametersByName.Add(parameterName, newValue);

        }

    }

}
