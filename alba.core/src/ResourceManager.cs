/*
 * Tracks named resources and two kinds of claims on them: per-task use counts and per-user locks.
 * AddResource fills the name-keyed table, and AddResourceUser and AddResourceLocker record which
 * task or user touches which resource. The Increase, Decrease, Lock and Unlock methods then walk
 * those records and call into the matching Resource. GetInstance hands out one shared instance,
 * but the public constructor also allows separate ones, and TaskGroup receives its manager from
 * its caller.
 */
using System;
using System.Collections;
using Framework.Utilities.Logging;

namespace alba.core
{
	public sealed class ResourceManager
	{
		private static ResourceManager mInstance = new ResourceManager();
		public Hashtable Resources = new Hashtable();
		/// <summary>
		/// Entries pair a task name with a resource name; a task listed twice for one resource
		/// changes that resource's count twice.
		/// </summary>
		private ArrayList TaskResourceUses = new ArrayList();
		/// <summary>
		/// Entries pair a lock owner, such as a task group name, with a resource name.
		/// </summary>
		private ArrayList ResourceLockers = new ArrayList();

		public ResourceManager()
		{			
		}
		
		public static ResourceManager GetInstance()
		{	
			return mInstance;	
		}
		
		public Resource AddResource(string name,int maxuse)
		{
			Resource res=new Resource(name,maxuse);
			// Hashtable.Add throws ArgumentException when the name is already registered.
			this.Resources.Add(name,res);
			return res;
		} 
		
		public void IncreasResourceUseForTask(string taskname)
		{
			Resource res;
			// Every entry whose user equals the task name raises that resource's count; a resource
			// name missing from the table gives null and then a NullReferenceException.
			foreach(ResourceUse use in TaskResourceUses)
			{
				if(use.user.Equals(taskname))
				{
					res=(Resource)Resources[use.resourcename];
					res.IncreaseUseCount();
					DefaultLogger.WriteDebug("Increase count for resource "+res.Name);
				}
			}
		}
		
		private Resource GetResource(string name)
		{
			// Hashtable returns null for an unknown name, so callers get a NullReferenceException
			// when they call into the result.
			return (Resource)Resources[name];	
		}

		public bool LockResourceForUser(string user,string resource)
		{
			try
			{
				Resource res=GetResource(resource);
				return res.Lock(user);
			}
			catch(Exception E)
			{
				throw E;
			}
		}
		
		public bool LockResourcesForUser(string user)
		{
			foreach(ResourceUse use in ResourceLockers)
			{
				if(use.user==user)
				{
					// On the first refused lock, UnlockResourcesForUser runs over all of the
					// user's listed resources before false is returned.
					if(!LockResourceForUser(user,use.resourcename))
					{
						UnlockResourcesForUser(user);
						return false;
					}
				}
			}
			DefaultLogger.WriteInformation("Resources LOCKED for user "+user);
			return true;
		}
		
		public int UnlockResourcesForUser(string user)
		{
			// Counts only the resources whose Unlock reported true; TaskGroup logs a release only
			// when this is above zero.
			int count=0;
			foreach(ResourceUse use in ResourceLockers)
			{
				if(use.user==user)
					if(UnlockResourceForUser(user,use.resourcename))
					{
						count++;
					}
			}
			return count;
		}

		public bool UnlockResourceForUser(string user,string resource)
		{
			Resource res=GetResource(resource);
			return res.Unlock(user);
					
		}

		public void AddResourceLocker(string user,string resource)
		{
			ResourceLockers.Add(new ResourceUse(user,resource));		
		}

		public void AddResourceUser(string user,string resource)
		{
			TaskResourceUses.Add(new ResourceUse(user,resource));		
		}

		
		public void DecreasResourceUseForTask(string taskname)
		{
			Resource res;
			foreach(ResourceUse use in TaskResourceUses)
			{
				if(use.user.Equals(taskname))
				{
					res=(Resource)Resources[use.resourcename];
					res.DecreaseUseCount();
					DefaultLogger.WriteDebug("Decrease count for resource "+res.Name);
				}
			}
			
		}


		internal void ClearResources()
		{
			// Only the resource table and the task uses are replaced; the lockers list keeps its
			// entries.
			Resources = new Hashtable();
			TaskResourceUses = new ArrayList();
		}

		internal bool IsAllResourcesClearForUser(string user)
		{
			string current="";
			Resource res;
			try
			{
				foreach(ResourceUse use in TaskResourceUses)
				{
					if(use.user.Equals(user))
					{
						current=use.resourcename;
						res=(Resource)Resources[use.resourcename];
						// A resource counts as busy once its use count reaches its maximum, e.g.
						// MaxUsers 2 with CurrentUseCount 2 gives false.
						if(res.CurrentUseCount>=res.MaxUsers)
							return false;
					}
				}
				return true;
			}
			catch(Exception E)
			{
				// current holds the last resource looked at, so an unknown name, which comes back
				// as null from the table, is reported by that resource name.
				throw new ApplicationException("Error while checking resource: "+current,E);
			}
		}
	}
}
