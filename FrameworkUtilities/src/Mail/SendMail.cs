using System;
using System.Net.Mail;

namespace Framework.Utilities.Mail
{
	/// <summary>
	/// One message sent over SMTP to SmtpServer; an empty Attachment means none.
	/// </summary>
	public class SendMail
	{
		public string To = string.Empty;
		public string Subject = string.Empty;
		public string Body = string.Empty;
		public string SmtpServer = string.Empty;
		public string Attachment = string.Empty;

		public void Send()
		{
			using(MailMessage message = new MailMessage("alba@" + Environment.MachineName, To, Subject, Body))
			{
				if(Attachment.Length > 0)
					message.Attachments.Add(new Attachment(Attachment));
				using(SmtpClient client = new SmtpClient(SmtpServer))
					client.Send(message);
			}
		}
	}
}
