/*
 * Uploads the files found directly in source.dir to ftp.target.dir on an FTP server, handing the
 * FtpClient a StreamWriter opened on output.log.file. The client logs in, switches to binary mode
 * and changes to the target directory before any upload. WriteUploadSummary runs after the loop
 * and before the writer is closed.
 */
using System.Collections;
using System.IO;

using Framework.Utilities.Logging;
using Framework.Utilities.FTP;
using alba.core;

namespace alba.core.tasks.FTP
{
	public class FTPUploadFile : ITask
	{		
		#region ITask Members

		public FTPUploadFile()
		{
		}

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string Server=parameters["ftp.server.name"].ToString();
			string Port=parameters["ftp.server.port"].ToString();
			string UserName=parameters["ftp.username"].ToString();
			string Password=parameters["ftp.password"].ToString();
			string OutputFileName=parameters["output.log.file"].ToString();
			string TargetDir=parameters["ftp.target.dir"].ToString();
			string SourceDir=parameters["source.dir"].ToString();

			StreamWriter sw= new StreamWriter(OutputFileName);
			
			FtpClient FTP= new FtpClient(Server,UserName,Password,sw);

			FTP.Port=int.Parse(Port);
	
			FTP.Login();
			FTP.BinaryMode=true;
			FTP.ChangeDir(TargetDir);

			FTP.CountFiles(SourceDir);

			// Directory.GetFiles with only a path lists the top directory, so files in
			// subdirectories are not uploaded.
			string[] pFiles = Directory.GetFiles(SourceDir);

			foreach (string pFile in pFiles)
			{
				FTP.Upload(pFile,false);
			}			

			FTP.WriteUploadSummary();

			sw.Close();
		}

		#endregion
	}

}
