using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace alba.Tests
{
	/// <summary>
	/// FTP upload and mail against servers from Debian's python3-pyftpdlib and python3-aiosmtpd,
	/// started on 127.0.0.1 for the test.
	/// </summary>
	public class NetworkTaskTests
	{
		/// <summary>
		/// Tries a TCP connect every 100 ms, up to 100 times; the probe connection is closed at
		/// once. If no attempt succeeds, the server is killed and InvalidOperationException is
		/// thrown.
		/// </summary>
		private static Process StartServer(string arguments, int port)
		{
			Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { UseShellExecute = false });
			for(int i = 0; i < 100; i++)
			{
				try
				{
					using(new TcpClient("127.0.0.1", port))
						return server;
				}
				catch(SocketException)
				{
					Thread.Sleep(100);
				}
			}
			server.Kill();
			throw new InvalidOperationException("The server on port " + port + " did not start");
		}

		[Fact]
		public void FtpUploadLandsOnTheServerAndWritesItsSummary()
		{
			string work = AlbaRun.Dir();
			Directory.CreateDirectory(Path.Combine(work, "root", "incoming"));
			Directory.CreateDirectory(Path.Combine(work, "up"));
			File.WriteAllText(Path.Combine(work, "up", "1.txt"), "one");
			File.WriteAllText(Path.Combine(work, "up", "2.txt"), "two");
			// Binding port 0 makes the system pick a free port, which is read and released so
			// pyftpdlib can bind it.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			// -w allows uploads and -d sets the FTP root; the chosen port reaches the task file as
			// the ftp.port parameter.
			Process server = StartServer("-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u alba -P secret -d " + Path.Combine(work, "root"), port);
			try
			{
				string log = AlbaRun.Run("ftp.xml", "work", work, "ftp.port", port.ToString());
				Assert.Contains("[ftp] [FINISHED] [OK]", log);
			}
			finally
			{
				server.Kill();
			}
			Assert.Equal("one", File.ReadAllText(Path.Combine(work, "root", "incoming", "1.txt")));
			Assert.Equal("two", File.ReadAllText(Path.Combine(work, "root", "incoming", "2.txt")));
			// ftp.xml writes a summary that must count both files as uploaded and none as failed.
			Assert.Contains("Files counted: 2, uploaded: 2, failed: 0", File.ReadAllText(Path.Combine(work, "ftp-summary.txt")));
		}

		[Fact]
		public void MailWithAttachmentReachesTheSmtpServer()
		{
			string work = AlbaRun.Dir();
			File.WriteAllText(Path.Combine(work, "report.txt"), "report");
			string maildir = Path.Combine(work, "maildir");
			// The SMTP server listens on the fixed port 25 and stores each message in a Maildir,
			// so delivered mail appears under maildir/new.
			Process server = StartServer("-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + maildir, 25);
			try
			{
				Assert.Contains("[mail] [FINISHED] [OK]", AlbaRun.Run("mail.xml", "work", work));
			}
			finally
			{
				server.Kill();
			}
			// Reads the first stored message; the run is expected to send exactly one.
			string message = File.ReadAllText(Directory.GetFiles(Path.Combine(maildir, "new"))[0]);
			Assert.Contains("To: ops@example.com", message);
			Assert.Contains("Subject: Upload done", message);
			Assert.Contains("The files are on the server.", message);
			Assert.Contains("attachment; filename=report.txt", message);
			// The attachment body is base64-encoded, so the test looks for the encoded form of
			// "report".
			Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("report")), message);
		}
	}
}
