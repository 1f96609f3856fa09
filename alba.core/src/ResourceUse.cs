/*
 * Pairs a user name with the name of a resource it uses.
 */
namespace alba.core
{
	public class ResourceUse
	{
		public string user;
		public string resourcename;
		public ResourceUse(string user,string resourcename)
		{
			this.user=user;
			this.resourcename=resourcename;
		}
	}
}
