using System;
using System.IO;
using System.Net;

namespace Framework.Utilities.FTP
{
	/// <summary>
	/// Uploads files to one folder of an FTP server over System.Net's FTP requests, and counts
	/// what it uploads for a summary written to the log writer.
	/// </summary>
	public class FtpClient
	{
		private string mServer, mUser, mPassword, mDir = string.Empty;
		private StreamWriter mLog;
		private int mCounted, mUploaded, mFailed;

		public int Port = 21;
		public bool BinaryMode = true;

		public FtpClient(string server, string user, string password, StreamWriter log)
		{
			mServer = server;
			mUser = user;
			mPassword = password;
			mLog = log;
		}

		private FtpWebRequest Request(string path, string method)
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + mServer + ":" + Port + "/" + path);
			request.Credentials = new NetworkCredential(mUser, mPassword);
			request.Method = method;
			request.UseBinary = BinaryMode;
			return request;
		}

		/// <summary>
		/// Lists the login folder, so wrong credentials or an unreachable server fail here.
		/// </summary>
		public void Login()
		{
			Request(string.Empty, WebRequestMethods.Ftp.ListDirectory).GetResponse().Close();
			mLog.WriteLine("Logged in to " + mServer + ":" + Port + " as " + mUser);
		}

		public void ChangeDir(string dir)
		{
			mDir = dir.Replace('\\', '/').Trim('/');
			Request(mDir + "/", WebRequestMethods.Ftp.ListDirectory).GetResponse().Close();
			mLog.WriteLine("Changed folder to " + mDir);
		}

		public int CountFiles(string localDir)
		{
			mCounted = Directory.GetFiles(localDir).Length;
			return mCounted;
		}

		/// <summary>
		/// Uploads one file into the current folder; with resume, only the part the server does
		/// not hold yet is sent and appended. A failure is logged and counted, not thrown.
		/// </summary>
		public void Upload(string file, bool resume)
		{
			string remote = (mDir.Length > 0 ? mDir + "/" : string.Empty) + Path.GetFileName(file);
			try
			{
				long offset = 0;
				if(resume)
				{
					try
					{
						using(FtpWebResponse size = (FtpWebResponse)Request(remote, WebRequestMethods.Ftp.GetFileSize).GetResponse())
							offset = size.ContentLength;
					}
					catch(WebException)
					{
					}
				}
				FtpWebRequest request = Request(remote, offset > 0 ? WebRequestMethods.Ftp.AppendFile : WebRequestMethods.Ftp.UploadFile);
				using(FileStream input = File.OpenRead(file))
				{
					input.Seek(offset, SeekOrigin.Begin);
					using(Stream output = request.GetRequestStream())
						input.CopyTo(output);
				}
				request.GetResponse().Close();
				mUploaded++;
				mLog.WriteLine("Uploaded " + file + " to " + remote);
			}
			catch(Exception e)
			{
				mFailed++;
				mLog.WriteLine("Failed to upload " + file + ": " + e.Message);
			}
		}

		public void WriteUploadSummary()
		{
			mLog.WriteLine("Files counted: " + mCounted + ", uploaded: " + mUploaded + ", failed: " + mFailed);
		}
	}
}
