using System.Data.SqlClient;
using System.Collections;
using System.IO;
using Framework.Utilities.Compression;
using alba.core;

namespace alba.core.tasks.SqlServer
{
	public class InsertFileAsImage : ITask
	{

		#region ITask Members

		/// <summary>
		/// filename and output.filename must both be present. The whole file is read into memory as
		/// text and compressed under its bare file name into the zip archive output.filename.
		/// </summary>
		public void Start(Hashtable properties, Hashtable parameters)
		{
		
			// get command parameters 
			string filename = parameters["filename"].ToString();
			string OutputFileName = parameters["output.filename"].ToString();

			string inpufileName = Path.GetFileName(filename);

			// open the file for reading
			StreamReader reader = File.OpenText(filename)  ;

			// read all into memory
			string inputdata = reader.ReadToEnd(); ;
			reader.Close();

			// compress data
			File.WriteAllBytes(OutputFileName, ZipHelper.CompressString(inputdata, inpufileName));


		}

		#endregion
	}
}
