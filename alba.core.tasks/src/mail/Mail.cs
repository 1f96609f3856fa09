/*
 * Sends one mail through SendMail using smtp.server.name, mail.recipient, mail.subject and
 * mail.body, which must all be present because their values are read with ToString.
 * mail.attachment is optional; when absent, Attachment stays an empty string.
 */
using System.Collections;
using Framework.Utilities.FileSystem;
using Framework.Utilities.Mail;
using alba.core;

namespace alba.core.tasks.mail
{
	public class Mail : ITask
	{
		public Mail()
		{
		}

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string SmtpServer = parameters["smtp.server.name"].ToString();
			string Recipient = parameters["mail.recipient"].ToString();
			string MailBody = parameters["mail.body"].ToString();
			string MailSubject = parameters["mail.subject"].ToString();
			string Attachment="";

			if (parameters["mail.attachment"] != null)
				Attachment= parameters["mail.attachment"].ToString() ;
			
			SendMail Mail = new SendMail();

			Mail.Body=MailBody;
			Mail.Subject=MailSubject;
			Mail.To=Recipient;

			Mail.SmtpServer= SmtpServer;
			Mail.Attachment= Attachment;

			
			Mail.Send();
		}

		#endregion
	}
}
