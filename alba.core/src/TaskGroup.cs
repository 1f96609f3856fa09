/*
 * Groups worker threads that share one set of resource locks, taken under the group's name. Each
 * added task is filed in a subgroup by its name suffix, and the group answers that task's
 * before-start vote and follows its status events. The first task to start while the group is
 * NotStarted takes all the locks, and later ones only need a compatible suffix. Only one non-empty
 * suffix runs at a time, and the locks are given back when the work ends.
 */
using System;
using System.Collections;
using Framework.Utilities.Logging;
namespace alba.core
{
	public class TaskGroup
	{
		public string Name;
		public string TaskNameSuffix;
		public int NumberOfTasks;
		/// <summary>
		/// Maps a task name suffix to its holder of tasks; the empty suffix is a subgroup like any
		/// other.
		/// </summary>
		private Hashtable SubGroups=new Hashtable();
		private string mResources;
		private string[] Resources;
		private TaskStatusENUM mStatus;
		private ResourceManager mResourceManager;
		private string mRunningSuffix=string.Empty;

		public event TaskGroupEventHandler TaskGroupEvent;
		internal ResourceManager ResourceManager{get{return mResourceManager;}}
		public TaskStatusENUM Status
		{
			get {return mStatus;}
			set 
			{
				// The event fires only on a real change, so repeated Running reports from several
				// tasks raise it once.
				if(value!=mStatus)
				{
					mStatus=value;
					if(TaskGroupEvent!=null)
					{
						TaskGroupEvent(this,new TaskEventArgs(mStatus));
					}
				}
			}
		}
		public string RunningSuffix{get{return mRunningSuffix;}}
		
		public string GetResourceString() {return mResources;}
		internal TaskGroup(string Name,string resources,ResourceManager resmgr)
		{
			this.mResourceManager=resmgr;
			this.Name=Name;
			this.mResources=resources;
			// An empty resource string registers no lockers and leaves Resources null, so locking
			// later finds no entries for this name and succeeds.
			if(this.mResources.Length>0)
			{
				this.Resources=resources.Split(",".ToCharArray());
				foreach(string resource in Resources)
					resmgr.AddResourceLocker(this.Name,resource);
			}	
		}

		public bool IsAvailable(string Suffix)
		{
			// With running suffix "b", both "b" and "" are allowed and "a" is refused; with no
			// running suffix every suffix is allowed.
			if(Suffix==this.RunningSuffix) return true;
			if(Suffix=="") return true;
			if(this.RunningSuffix=="") return true;
			return false;
		}

		public void AddTask(WorkerThread item)
		{
			string id=item.TaskNameSuffix;
			holder h=(holder)SubGroups[id];
			// Handlers are attached on every call, so adding the same task twice makes it report
			// twice.
			item.taskevent+=new TaskEventHandler(item_taskevent);
			item.beforeStartEvent+=new BeforeStartEventHandler(item_beforeStartEvent);
			if(h==null)
			{
				h=new holder(id);
				SubGroups.Add(id,h);
				h.Tasks.Add(item);
			}
			else
			{
				h.Tasks.Add(item);			
			}
		}

		private bool LockResources()
		{
			return mResourceManager.LockResourcesForUser(this.Name);
		}
		private int UnlockResources()
		{
			return mResourceManager.UnlockResourcesForUser(this.Name);
		}
		private void item_beforeStartEvent(WorkerThread sender)
		{
			IBeforeStartEventRespons response=sender;
			if(!IsAvailable(sender.TaskNameSuffix))
			{
				response.VoteNotOk();
				return;
			}
			// Locks are only taken for the first start; while the group runs, later tasks are let
			// through without locking again.
			if(this.Status==TaskStatusENUM.NotStarted)
			{
				if(this.LockResources())
				{
					response.VoteOk();
				}
				else 
				{
					response.VoteNotOk();
				}
			}
			else
			{
				response.VoteOk();
			}
							
		}

		private void item_taskevent(WorkerThread sender, TaskEventArgs e)
		{
			holder h=(holder)SubGroups[sender.TaskNameSuffix];
			
			if(e.status==TaskStatusENUM.Running)
			{
				h.Status=TaskStatusENUM.Running;
				this.Status=TaskStatusENUM.Running;
				// A task without a suffix runs beside any subgroup, so it does not take the
				// running suffix's place.
				if(sender.TaskNameSuffix!="")
					this.mRunningSuffix=sender.TaskNameSuffix;	
				return;
			}

			// Locks are released and the group returns to NotStarted only once every task in this
			// suffix subgroup has finished and no task of another subgroup still runs.
			if(e.status==TaskStatusENUM.Finished)
			{
				bool allfinished=true;
				foreach(WorkerThread task in h.Tasks)
				{
					if(task.Status!=TaskStatusENUM.Finished) 
					{
						allfinished=false;
						break;
					}
				}
				if(allfinished)
				{
					// The running suffix is cleared as soon as its own subgroup is done, even if
					// tasks of other subgroups still run and keep the locks held.
					if(h.name==this.mRunningSuffix)
						this.mRunningSuffix="";
					foreach(holder other in SubGroups.Values)
						foreach(WorkerThread task in other.Tasks)
							if(task.Status==TaskStatusENUM.Running)
								allfinished=false;
				}
				if(allfinished)
				{
					// The returned count is only used to decide whether to log.
					if(this.UnlockResources()>0)
						DefaultLogger.WriteInformation("Resources UNLOCKED for user "+this.Name);
					h.Status=TaskStatusENUM.Finished;
					// Returning to NotStarted makes the next before-start vote lock the resources
					// again.
					this.Status=TaskStatusENUM.NotStarted;
					this.mRunningSuffix="";
				}
			}			
		}
	}
}
