/*
 * Loads a task-runner XML description, with its include and selected-tasks files, into resources,
 * task groups, task definitions and events. Each selected task becomes a WorkerThread, and the
 * workers run in a polling loop that honours dependencies, resource limits, a thread cap and
 * timeouts. Workers report through item_taskevent, which records finished composite names in
 * CompleteTasks; the loop and CanStartTask read that list to start successors and to detect the
 * end. Load must precede Run. A static ThreadStatus, shared with the nested managers started for
 * event subtask files, gathers per-task results that SetRunPropertyForXMLDoc writes into a
 * rerunnable copy of the task file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text.RegularExpressions;
using Framework.Utilities.Logging;
using System.Threading;

namespace alba.core
{
	/// <summary>
	/// Each instance handles one task file; every event subtask file gets its own nested instance,
	/// while ThreadStatus and the log buffer are static and shared by all of them.
	/// </summary>
	public class TaskManager
	{
		/// <summary>
		/// Name of the root element: ToXml writes it, LoadIncludes builds the properties document
		/// under it, and XMLProperties is given it.
		/// </summary>
		const string ROOTELEMENT="taskrunner";

		// package-level global variables
		static string mLogPath = string.Empty;
		static bool mAppendLog=false;
		/// <summary>
		/// Full path passed to InitLogFile, returned by the static logfile property.
		/// </summary>
		static string mCompleteLogPath = string.Empty;
		/// <summary>
		/// Static, so one result table serves every TaskManager; the first constructor creates it
		/// and each WorkerThread gets it through AssociatedStatusObject in AddSelectedTask.
		/// </summary>
		static ThreadStatus threadStatus=null;
		
		#region Public attributes and properties
		/// <summary>
		/// Static copy of the override flag, written by every LoadSelectedTasks call, so the most
		/// recently loaded manager decides the value InitLogFile passes to DefaultLogger.Init.
		/// </summary>
		public static bool mpOverrideRunAttribute = false;
		/// <summary>
		/// Backing delegate for TaskRunnerEvent; the Status setter raises it.
		/// </summary>
		private TaskRunnerEventHandler mTaskRunnerEvent;
		/// <summary>
		/// Composite names of tasks whose Finished event has been handled, except tasks sent back
		/// for a retry. It is also the lock object that guards itself between worker events and the
		/// run loop. Run stops looping once its count equals the number of selected tasks.
		/// </summary>
		ArrayList CompleteTasks = new ArrayList();
		public Hashtable TaskGroups = new Hashtable();
		public ResourceManager ResMgr = ResourceManager.GetInstance();
		public ArrayList EventDefinitions = new ArrayList();
		/// <summary>
		/// Task definitions keyed by name, which carries the "parent." prefix when a parent name is
		/// set; a duplicate name is dropped by AddTaskDefinition.
		/// </summary>
		public Hashtable TaskDefinitions = new Hashtable();
		private Hashtable listofnames;

		/// <summary>
		/// Edges from a selected task's composite name to each predecessor's composite name, built
		/// by CreateSelectedDependencies and read by CanStartTask.
		/// </summary>
		public ArrayList SelectedDependencies = new ArrayList();
		int mLogLevel=1;
		/// <summary>
		/// Start and end in ticks; only set by a top-level Run, that is, one with an empty parent
		/// task name.
		/// </summary>
		long mStartTime;
		long mEndTime;
		/// <summary>
		/// When true, run attributes are ignored while loading and the flag is handed to every
		/// started worker.
		/// </summary>
		bool mOverrideRunAttribute = false;
		
		/// <summary>
		/// Holds the running-task count and the cap from the maxthreads attribute; created in
		/// SetMaxNumberOfThreads during Load and also used as its own lock.
		/// </summary>
		TaskCounter mTaskCounter;
		TaskStatusENUM mStatus;
		/// <summary>
		/// Set under the instance lock by RequestCancel; the run loop checks it before each task
		/// and after each pass.
		/// </summary>
		bool mRequestCancel=false;
	
		// private global variables
		private XmlTextWriter tw;
		/// <summary>
		/// Writer pair used only while ToXml runs; the Write helpers append to tw, so they must
		/// only be called from inside ToXml.
		/// </summary>
		private StringWriter sw;

		/// <summary>
		/// Set by CheckForCriticalErrors to the exception of a critical task that failed
		/// internally; Run does not throw it, so callers read it after Run returns.
		/// </summary>
		public Exception Exception;

		/// <summary>
		/// Static text of pending warnings, each ending with "##%%"; AddSelectedTaskFromXml appends
		/// to it and the next top-level Run logs and empties it.
		/// </summary>
		public static string logBuffer="";
		
		public string ParentName {get {return mParentName;}}

		/// <summary>
		/// Starts true and is cleared when a critical task finally fails; Run's finally block uses
		/// it to pick the ON_FINISH_OK or ON_FINISH_FAILED events.
		/// </summary>
		public bool Success 
		{
			get {return mSuccess;}
			set {mSuccess = value;}
		}

		ArrayList FailedTasks = new ArrayList();
		/// <summary>
		/// One DependencyEntry per dependency of each task definition, or one with an empty
		/// predecessor when a definition has none; built by CreateDependencyTree.
		/// </summary>
		ArrayList DependencyTree = new ArrayList();
		/// <summary>
		/// Selected workers keyed by composite name, filled by AddSelectedTask and walked by the
		/// run loop.
		/// </summary>
		Hashtable mSelectedTasks = new Hashtable();
		XmlDocument mXDoc;
		XmlDocument mXSelected;
		/// <summary>
		/// Document holding the enumerations and properties sections merged from the include files;
		/// XMLProperties is built on it.
		/// </summary>
		XmlDocument mXProperties;
		string mFilename;
		bool mSuccess=true;
		/// <summary>
		/// Scratch list that GetDependencies and GetDependentTasks fill; CreateSelectedDependencies
		/// resets it for each selected task.
		/// </summary>
		ArrayList path;
		/// <summary>
		/// Prefix joined with "." to task names and dependency names when non-empty; it is also the
		/// thread name of a top-level run.
		/// </summary>
		string mParentName;
		/// <summary>
		/// Folder of the task file, or AlbaZipLib.Directory when the file name has no folder part;
		/// SetRunPropertyForXMLDoc reads and writes relative to it.
		/// </summary>
		string mWorkingDirectory;
		/// <summary>
		/// True when this manager runs an event's subtask file; it keeps SetRunPropertyForXMLDoc
		/// from deleting the Remain copy.
		/// </summary>
		bool mPreOrPostEvent = false;

		public string Filename { get {return mFilename;} }
		/// <summary>
		/// Property table of the XMLProperties built during Load.
		/// </summary>
		public Hashtable Properties {get {return mXMLProperties.Properties;}}
		XMLProperties mXMLProperties = null;

		/// <summary>
		/// Raises TaskRunnerEvent only when the value changes, so assigning Running twice raises it
		/// once.
		/// </summary>
		public TaskStatusENUM Status
		{
			get{ return mStatus;}
			set
			{
				if(mStatus != value)
				{
					mStatus = value;
					if(mTaskRunnerEvent!= null)
						mTaskRunnerEvent(this, new TaskEventArgs(mStatus));
				}
			}

		}
		#endregion
		
		/// <summary>
		/// Synchronized accessors lock on this instance, the same lock that RequestCancel and
		/// CanStartTask take with Monitor.
		/// </summary>
		public event TaskRunnerEventHandler TaskRunnerEvent 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { mTaskRunnerEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { mTaskRunnerEvent -= value; }

		}

		private void item_beforeStartEvent(WorkerThread sender)
		{
		}


		private void TaskGroupEventHandler(TaskGroup sender, TaskEventArgs e)
		{
		}


		/// <summary>
		/// Handles each worker's status events and acts only on Finished. It lowers the running
		/// count, logs the outcome, decides whether the task counts as complete, and gives back its
		/// resource use, so the run loop can start successors or finish.
		/// </summary>
		void item_taskevent(WorkerThread sender, TaskEventArgs e)
		{
			if(e.status == TaskStatusENUM.Finished)
			{
				// False only on the retry path; the task then stays out of CompleteTasks, so Run
				// keeps waiting for its next finish.
				bool DoDependentTasks = true;
				Monitor.Enter(mTaskCounter);
				mTaskCounter.RunningTasks--;
				Monitor.Exit(mTaskCounter);

				string timetext = "[TOTAL TIME: " + sender.RunTime.ToString() + "]";
				if(sender.SuccessLevel == SuccessLevelENUM.Success)
				{
					DefaultLogger.WriteInformation("[FINISHED] [OK] " + timetext);
				}
				else
				{
					// A false condition logs nothing and still counts as complete; CanStartTask
					// treats it like success for successors.
					if(sender.SuccessLevel == SuccessLevelENUM.ConditionEvaluatedToFalse)
					{
					}
					else
					{
						// An internal exception with retries left in the definition does not
						// complete the task: the worker is prepared again and no failure is
						// recorded in ThreadStatus.
						if(sender.FailReasonCode == FailReasonCodeENUM.InternalException)
						{
							if (sender.TaskDefinition.RetryCount > 0)
							{
								DoDependentTasks = false;
								DefaultLogger.WriteError("[FINISHED] [NOK] " + sender.RetryCount.ToString());
								sender.PrepareForRetry();
							}
							else
							{
								// With no retries configured, the user error message is written,
								// Success is cleared only for a critical task, and ThreadStatus
								// marks the task unsuccessful.
								WriteUserErrorMessage(sender);
								DefaultLogger.WriteError("[FINISHED] [NOK] " + timetext, sender.Exception);
								if(sender.Critical)
								{
									Success = false;
								}
								
								threadStatus.SetStatus(sender.CompositeName, false);
							}
						}
						else
						{
							// Any other failure reason is logged as a predecessor failure and
							// marked unsuccessful in ThreadStatus.
							threadStatus.SetStatus(sender.CompositeName, false);
							DefaultLogger.WriteInformation(sender.CompositeName + " Never started because it's predecessor failed!");
						}
					}
				}

				if (DoDependentTasks)
				{
					// The lock taken here is released only after the resource release below, so
					// the completion entry and the freed resource are published under one hold of
					// the lock.
					Monitor.Enter(CompleteTasks);
					CompleteTasks.Add(sender.CompositeName);
				}
				ResMgr.DecreasResourceUseForTask(sender.CompositeName);

				// On the retry path the lock was never taken, so Exit throws
				// SynchronizationLockException; the empty catch absorbs it.
				try
				{
					Monitor.Exit(CompleteTasks);
				}
				catch
				{
				}
			}
		}
	
		/// <summary>
		/// Resolves the definition's ErrorMessage through the properties, using the worker's enum
		/// table and suffix, and writes it only when the result is non-empty. Any failure is logged
		/// at debug level and swallowed, so completion handling continues.
		/// </summary>
		private void WriteUserErrorMessage(WorkerThread sender)
		{
			try
			{
				string message;
				Hashtable enumvalues;
				mXMLProperties.GetPropertyValue(sender.TaskDefinition.ErrorMessage, sender.EnumTable, sender.Suffix, out message, out enumvalues);
				if(message.Length > 0)
				{
					UserErrorMessage.WriteErrorMessage(sender.TaskDefinition.name, message, sender.Exception);
				}
			}
			catch(Exception e )
			{
				DefaultLogger.WriteDebug("Could not write to 'user error messages' file! " + e.Message);
			}
		}
		#region public methods
		/// <summary>
		/// Runs the parameterless Run on a new thread and returns at once; callers follow progress
		/// through Status and TaskRunnerEvent.
		/// </summary>
		public void RunAsynch()
		{
			Thread t = new Thread(new ThreadStart(Run));
			t.Start();			
		}

		/// <summary>
		/// Only sets the flag; the run loop leaves at its next check and then asks running workers
		/// to cancel.
		/// </summary>
		public void RequestCancel()
		{
			Monitor.Enter(this);
			mRequestCancel = true;
			Monitor.Exit(this);
		}

		/// <summary>
		/// Writes the shared static ThreadStatus, so the setting applies to every manager;
		/// SetRunPropertyForXMLDoc does nothing unless it is on.
		/// </summary>
		public void SetCollectTaskResults(bool CollectTaskResults)
		{
			threadStatus.CollectTaskResults = CollectTaskResults;
		}
		/// <summary>
		/// Creates the shared ThreadStatus on first construction only; later instances reuse it.
		/// </summary>
		public TaskManager()
		{
			if(threadStatus == null)
			{
				threadStatus = new ThreadStatus();
			}
		}
		/// <summary>
		/// Runs every subtask file of each ON_START event (name compared case-insensitively) before
		/// any task of this manager starts. Each file gets its own manager, loaded with this
		/// manager's override flag and run synchronously to the end. The debug header is written
		/// once, before the first file.
		/// </summary>
		private void ProcessStartEvents()
		{
			if(EventDefinitions.Count > 0)
			{
				bool WriteTextTasksStarted = false;
				foreach (EventDefinition e in EventDefinitions)
				{
					if(e.name.ToUpper() == "ON_START")
					{
						foreach(string file in e.subTaskFiles)
						{
							if(!WriteTextTasksStarted)
							{
								DefaultLogger.WriteDebug("STARTING TASKS FOR: " + mFilename + " ---------");
								WriteTextTasksStarted = true;
							}
							TaskManager tm = new TaskManager();
							tm.Load (file,mOverrideRunAttribute);
							// Passing ParentName as the parent skips the top-level start and end
							// logging in the nested run, and true marks it as an event run.
							tm.Run(ParentName, true);
						}
					}
				}
				if(WriteTextTasksStarted) DefaultLogger.WriteInformation("Tasks in: " + mFilename);
			}
		}

		/// <summary>
		/// Top-level entry point: an empty parent name turns on thread naming, start and end
		/// logging, and timing.
		/// </summary>
		public void Run()
		{
			DefaultLogger.WriteDebug("Running tasks in " + mFilename + ".");
			if(mOverrideRunAttribute) DefaultLogger.WriteDebug("\tignoring run attribute for each task.");
			Run("", false);	
		}

		/// <summary>
		/// Runs all selected tasks to completion or cancellation. Setup builds dependency edges and
		/// resource users, then the ON_START events run. Each loop pass walks every selected task,
		/// starting those whose predecessors, resources, thread cap and condition allow it, and
		/// stopping those past their timeout. Passes repeat every 500 ms until every selected task
		/// is complete. Afterwards run results are written and running workers are cancelled on
		/// request. The finally block raises Finished and runs the matching ON_FINISH events even
		/// when an exception escapes.
		/// </summary>
		public void Run(string ParentTaskName, bool PreOrPostEvent)
		{
			mPreOrPostEvent = PreOrPostEvent;
			bool AllTasksFinished=false;
			Status = TaskStatusENUM.Running;
			// Must run before the loop, since CanStartTask reads the SelectedDependencies and
			// resource users it creates.
			BuildDependencyTree();
			// Load normally builds the properties; this covers a manager whose properties were
			// never created.
			if(mXMLProperties == null)
			{
				mXMLProperties = new XMLProperties(mXProperties, ROOTELEMENT, null);
			}

			// Only the top-level run names the thread, logs the start, flushes pending warnings
			// and records the start time.
			if(ParentTaskName == "")
			{
				Thread.CurrentThread.Name = mParentName;
				
				DefaultLogger.WriteInformation("[STARTED]");
				// The buffer is taken and emptied in one step, so nothing added meanwhile is lost.
				string[] logs = Regex.Split(Interlocked.Exchange(ref logBuffer, ""), "##%%");
				// Every message ends with the separator, so the final split piece is empty and
				// skipped; an empty buffer yields one empty piece.
				foreach(string log in logs)
				{
					if(log != "")
					{
						DefaultLogger.WriteWarning(log);
					}
				}
			
				mStartTime = DateTime.Now.Ticks;

			}

			// Start events run synchronously here, so their tasks finish before this manager
			// starts any of its own.
			ProcessStartEvents();
			

			try{
				while(!AllTasksFinished)
				{
					foreach (DictionaryEntry de in SelectedTasks)
					{
						if(mRequestCancel)
							break;
						
						WorkerThread item = (WorkerThread)de.Value;
						// Only untouched tasks are offered to CanStartTask, which may also mark
						// one as failed through its predecessor.
						if(item.Status == TaskStatusENUM.NotStarted)
						{
							if(CanStartTask(item))
							{
								
								if(item.Condition.IndexOf("¤") > -1)
								{
									DefaultLogger.WriteInformation("jdoe");
								}
								
								// The condition is evaluated at start time with the task's suffix;
								// a false result marks the task instead of starting it.
								if(mXMLProperties.EvaluateCondition(item.Condition, "", item.TaskNameSuffix))
								{
									// Resource use and the running count go up before the start,
									// so CanStartTask for the next task in this pass already sees
									// the slot as taken.
									ResMgr.IncreasResourceUseForTask(item.CompositeName);
									Monitor.Enter(mTaskCounter);
									mTaskCounter.RunningTasks++;
									Monitor.Exit(mTaskCounter);
								
									// A start that a task group refused leaves the task waiting, so
									// its slot and resource use are given back at once.
									if(!item.StartThread(mXMLProperties.Properties, mOverrideRunAttribute))
									{
										ResMgr.DecreasResourceUseForTask(item.CompositeName);
										Monitor.Enter(mTaskCounter);
										mTaskCounter.RunningTasks--;
										Monitor.Exit(mTaskCounter);
									}
								}
								else
								{
									item.MarkConditionEvaluatedToFalse();
								}

							}
						}

						// Timeout is in seconds, and -1 means none; a StartTime of 0 or one in the
						// future is skipped. Example: Timeout 60 with 61.5 s elapsed gives
						// TotalSeconds 61.5 > 60, so the worker is stopped.
						if(item.Running)
						{
							long timenow = DateTime.Now.Ticks;
							
							if(item.TaskDefinition.Timeout != -1 && item.StartTime < timenow && item.StartTime != 0)
							{
								long elapsed = timenow - item.StartTime;
								TimeSpan elapsedTime = new TimeSpan(elapsed);
								if(elapsedTime.TotalSeconds > item.TaskDefinition.Timeout)
								{
									item.Stop();
								}
							}

						}
						// Runs after every task visit; it only records the exception of a failed
						// critical task in the Exception field.
						CheckForCriticalErrors();
					}
				
					if(mRequestCancel)
						break;
				
					// The run ends when every selected task has an entry in CompleteTasks. For
					// example, 4 selected and 4 complete ends it, while a task sent back for a
					// retry keeps it going.
					if(CompleteTasks.Count == SelectedTasks.Count)
					{
						string okText="[OK]";
						AllTasksFinished = true;
						if(ParentTaskName == "")
						{
							mEndTime = DateTime.Now.Ticks;
							if(!Success) okText="[NOK]";
							DefaultLogger.WriteInformation("[FINISHED] " + okText + " [TOTAL TIME " + new TimeSpan(mEndTime - mStartTime) + "]");
						}
					}
					else
					{
						// Joining the current thread with a timeout returns after 500 ms, so this
						// is the pause between passes.
						Thread.CurrentThread.Join(500);
					}
					CheckForCriticalErrors();
				}
				// Called after a cancel as well; it returns at once unless result collection is
				// on.
				SetRunPropertyForXMLDoc();
				if(mRequestCancel) 
				{
					StopRunningTasks();
				}
			}
			catch(Exception e) {
				throw e;
			}	
			finally 
			{
				// Runs whether the loop ends normally, by cancel or by an exception.
				Status = TaskStatusENUM.Finished;
				if(EventDefinitions.Count > 0)
				{
					bool WriteTextTasksStarted = false;
					foreach (EventDefinition e in EventDefinitions)
					{
						// && binds tighter than ||, so this picks ON_FINISH_OK when Success holds
						// and ON_FINISH_FAILED when it does not.
						if(mSuccess && e.name.ToUpper() == "ON_FINISH_OK" || !mSuccess && e.name.ToUpper() == "ON_FINISH_FAILED")
						{
							foreach(string file in e.subTaskFiles)
							{
								if(!WriteTextTasksStarted)
								{
									DefaultLogger.WriteDebug("Finalizing tasks for: " + mFilename + " --------- ");

									WriteTextTasksStarted = true;
								}
								TaskManager tm = new TaskManager();
								tm.Load (file,mOverrideRunAttribute);
								tm.Run(ParentName, true);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// When result collection is on and some thread failed, writes a copy of this task file
		/// into a "Remain." folder, with run flags set per task, together with its include, event
		/// subtask and task subtask files. When every thread succeeded it writes nothing, and
		/// inside a Remain folder it deletes the earlier copy. The output folder is the working
		/// folder itself when that path already contains "REMAIN." and the current year; otherwise
		/// it is a new dated folder below it.
		/// </summary>
		public void SetRunPropertyForXMLDoc()
		{
		
			if(!threadStatus.CollectTaskResults)
			{
				return;
			}
			

			string workDir = mWorkingDirectory;
			// mFilename may be a bare name; the file is read from the folder it was loaded from.
			string taskFile = Path.Combine(workDir, Path.GetFileName(mFilename));
			DateTime dt = DateTime.Now;
			
			// Folder name is "Remain." followed by the four-digit year and the two-digit month and
			// day, joined by hyphens.
			string lastYearOutput = "Remain." + dt.Year.ToString("0000") + "-" + dt.Month.ToString("00") + "-" + dt.Day.ToString("00");
			string outputDirectory="";
			string dst = "";
			bool RemainDirExist;
			

			// 1 Checking if we are running in a Remain directory
			
			RemainDirExist = workDir.ToUpper().IndexOf("REMAIN."+dt.Year.ToString("0000")) >= 0;
			// The check is case-insensitive and matches only the current year, so a rerun from a
			// Remain folder writes back into that same folder.
			if(RemainDirExist)
			{
				dst = Path.Combine(workDir, Path.GetFileName(mFilename));
				outputDirectory = workDir;
			}
			
			//2 Check if we have to create the directory
			else if(!threadStatus.WasAllThreadsSuccessful())
			{
						
				// Create directory if not exist
				outputDirectory = Path.Combine(workDir, lastYearOutput);
				Directory.CreateDirectory(outputDirectory);

				dst = Path.Combine(outputDirectory, Path.GetFileName(mFilename));
			}


			// 3 don't copy the file if all threads were successful
			if(threadStatus.WasAllThreadsSuccessful())
			{
				// A successful rerun inside a Remain folder removes its copy there, unless this
				// manager is running an event's subtask file.
				if (RemainDirExist && !mPreOrPostEvent) 
				{
					File.Delete(dst);
				}
				return;
			}



			// Past this point some thread failed, and outputDirectory has been set by one of the
			// two branches above.
			XmlDocument doc = new XmlDocument();
			using(StreamReader sr = new StreamReader(taskFile))
				doc.Load(sr);

			// 4 Copy all includefiles
			XmlNodeList IncludesNodes = doc.SelectNodes("./taskrunner/includes/file");
			// Include files already present in the output folder are left alone; a copy failure is
			// logged and the rest continue.
			foreach(XmlNode node in IncludesNodes)
			{
				string valueName = node.Attributes.GetNamedItem("name").Value.ToString();

				string src = Path.Combine(workDir, valueName);

				try 
				{	
					if(!File.Exists(Path.Combine(outputDirectory, valueName)))
					{
						File.Copy(src, Path.Combine(outputDirectory, valueName), true);
						File.SetAttributes(Path.Combine(outputDirectory, valueName), FileAttributes.Normal);
					}
				}
				catch(Exception ) 
				{
					DefaultLogger.WriteError("Could not copy include file: " + valueName + ", referenced by: " + mFilename);
				}
			}


		
			// 5 Find all tasks and if success, take them with out, otherwise copy the file and run = false.

			// Copy all subtask files to output dir
			XmlNodeList EventNodes = doc.SelectNodes("./taskrunner/events/event");
			// Subtask files of every event get the same treatment as include files.
			foreach(XmlNode node in EventNodes)
			{
				XmlNodeList subtaskNodes = node.SelectNodes("subtasks");
				foreach(XmlNode subtasknode in subtaskNodes)
				{
					string valueName = subtasknode.Attributes["filename"].Value.ToString();
					
					string src = Path.Combine(workDir, valueName);

					try 
					{	
						if(!File.Exists(Path.Combine(outputDirectory, valueName)))
						{
							DefaultLogger.WriteInformation("Copy file: " + src + ", " + Path.Combine(outputDirectory, valueName));
							
							
							File.Copy(src, Path.Combine(outputDirectory, valueName), true);
							File.SetAttributes(Path.Combine(outputDirectory, valueName), FileAttributes.Normal);
						}
					}
					catch(Exception ) 
					{
						DefaultLogger.WriteError("Could not copy related subtask file: " + valueName + ", referenced by: " + mFilename);
					}
				}
			}

			ArrayList taskSuccess = new ArrayList();
			ArrayList taskFailed = new ArrayList();
			XmlNodeList NodeList = doc.SelectNodes("//task");
			// Every task element in the file, at any depth, is sorted by its ThreadStatus value: 1
			// goes into taskFailed and 0 into taskSuccess; other values go into neither list.
			foreach(XmlNode node in NodeList)
			{
				
				XmlAttribute name = node.Attributes["name"];
				if(name != null)
				{
					string taskname = name.Value.ToString();
					if(threadStatus.GetStatus(taskname) == 1)
					{
						taskFailed.Add(taskname);
					}
					if(threadStatus.GetStatus(taskname) == 0)
					{
						taskSuccess.Add(taskname);
					}

					if(threadStatus.GetStatus(taskname) == 0)
					{
						// For tasks with status 0, the subtask file is copied without overwriting;
						// with the override flag set, all its tasks are also marked to run.
						XmlNode subtasknode = node.SelectSingleNode("subtasks");
						if(subtasknode != null)
						{
							XmlNode subtasks = subtasknode.Attributes["filename"];
							if(subtasks != null)
							{
								string pathAndFilename = Path.Combine(outputDirectory, subtasks.Value);

								try 
								{	
									if(!File.Exists(pathAndFilename))
									{
										// Copy file to outputfile
										string src = Path.Combine(workDir, subtasks.Value);

										File.Copy(src, pathAndFilename, false);
										File.SetAttributes(pathAndFilename, FileAttributes.Normal);

										if(mOverrideRunAttribute)
										{
											SetAllRunProperties(pathAndFilename, outputDirectory, "true", null);
										}
									}
								}
								catch(Exception ) 
								{
									DefaultLogger.WriteError("Could not copy and set run properties for subtask file: " +
										pathAndFilename + ", referenced by: " + mFilename);
								}
							}				
						}
					}
				}
			}
		
			try 
			{
				// taskSuccess is passed as the list to run and taskFailed as the list not to run;
				// tasks in neither list keep their run attribute.
				SetRunProperties(taskFile, outputDirectory, taskSuccess, taskFailed);
			}
			catch(Exception e) 
			{
				DefaultLogger.WriteError("Could not set run property for file: " + mFilename +
					" output: " + dst + ", exception: " + e.Message);
			}
		}
		
		
		
		/// <summary>
		/// Holds the CompleteTasks lock while scanning; when several critical tasks failed
		/// internally, the last one in the list supplies the exception.
		/// </summary>
		private void CheckForCriticalErrors()
		{
			Monitor.Enter(CompleteTasks);
			foreach (String t in CompleteTasks)
			{
				WorkerThread item = GetSelectedTaskByName(t, "");
				if(item.FailReasonCode == FailReasonCodeENUM.InternalException && item.Critical)
				{
					// internal error in thread
					Exception = item.Exception;
				}
			}
			Monitor.Exit(CompleteTasks);			
		}
		
		public TaskDefinition GetTaskDefinitionByName(string taskname)
		{
			// The Hashtable indexer gives null for an unknown name.
			return (TaskDefinition)TaskDefinitions[taskname];
		}
			
		
		/// <summary>
		/// Matches on composite name. For a multi-instance definition, an empty Suffix accepts the
		/// first match and a non-empty one requires equal suffixes; a single-instance task matches
		/// regardless of Suffix. Returns null when nothing matches.
		/// </summary>
		public WorkerThread GetSelectedTaskByName(string taskname, string Suffix)
		{
			foreach (DictionaryEntry item in SelectedTasks)
			{
				WorkerThread obj = (WorkerThread)item.Value;
				if(obj.CompositeName.Equals(taskname))
				{
						
					if(obj.TaskDefinition.AllowMultipleInstances)
					{
						if(Suffix.Equals(string.Empty))
						{
							return obj;
						}
						else if(obj.TaskNameSuffix == Suffix)
						{
							return obj;
						}
					}
					else
					{
						return obj;
					}
				}
			}
			return null;
		}
		
		public WorkerThread GetSelectedTaskByCompositeName(string compositeName)
		{
			foreach (DictionaryEntry item in SelectedTasks)
			{
				WorkerThread obj = (WorkerThread)item.Value;
				if(obj.CompositeName == compositeName)
				{
					return obj;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches on the plain name, unlike the lookups above. A multi-instance match also needs
		/// an equal suffix, otherwise the search goes on; a single-instance match is enough.
		/// </summary>
		public bool IsTaskSelected(string taskname, string Suffix)
		{
			foreach (DictionaryEntry item in SelectedTasks)
			{
				WorkerThread obj = (WorkerThread)item.Value;
				if(obj.Name == taskname)
				{
					if(obj.TaskDefinition.AllowMultipleInstances)
					{
						if(obj.TaskNameSuffix == Suffix)
						{
							return true;
						}
						else
						{
							continue;
						}
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}

		public TaskGroup GetTaskGroupByName(string name)
		{
			return (TaskGroup)TaskGroups[name];
		}

		/// <summary>
		/// Turns one selected task into a WorkerThread and registers it. It throws when the name
		/// has no definition, when the definition has a parameter table and Parameters is null or
		/// lacks any of its keys, or when a multi-instance task has no suffix. Example: definition
		/// keys src and dst, with Parameters holding only src, throws and names the definition's
		/// value for dst.
		/// </summary>
		public void AddSelectedTask(SelectedTask selectedtask, Hashtable Parameters, Hashtable SubTaskParameters, string overrideCriticalAttribute, string cond)
		{
			TaskDefinition taskdef=null;
			taskdef=GetTaskDefinitionByName(selectedtask.Name);
			if (taskdef == null)
				throw new System.ApplicationException("Can not add task " + selectedtask.Name + ". It's not defined in the dependency description document!");
				
			Hashtable hash = taskdef.Parameters;
			if (hash != null)
			{
				if (Parameters == null)
					throw new System.ApplicationException("No parameters specified for task " + selectedtask.Name);
				else
				{
					IDictionaryEnumerator de  = hash.GetEnumerator();
					while (de.MoveNext())
					{
						if(!Parameters.Contains(de.Key.ToString()))
						{
							throw new System.ApplicationException("Task " + selectedtask.Name + " missing parameter " + de.Value.ToString());
						}
					}
				}
			}

			string custom;
			// A type name starting with "@" refers to the built-in task library: "@Copy" becomes
			// TypeName "alba.core.tasks.Copy" in "alba.core.tasks.dll". The shared definition is
			// changed in place, so later selections of the same definition no longer see the "@".
			if(taskdef.TypeName.IndexOf("@") == 0)
			{
				// this is a wrapper task for classes in alba.core.tasks
				// use strip of the @ to get the type name
				custom = taskdef.TypeName.Substring(1);
				taskdef.Assembly = "alba.core.tasks.dll";
				taskdef.TypeName = "alba.core.tasks." + custom;
			}
			
			WorkerThread obj = new WorkerThread();
			obj.AssociatedStatusObject = threadStatus;
			obj.SubTaskParameters = SubTaskParameters;
			obj.TaskDefinition = taskdef;
			obj.Name = selectedtask.Name;
			obj.Properties = mXMLProperties;
			obj.Condition = cond;
			obj.EnumTable = selectedtask.EnumTable;
			obj.Suffix = selectedtask.Suffix;

			
			{
				// Precedence runs from the task's own critical attribute, to the caller's
				// override, to the definition. Only "true" or "false", in any case, change the
				// value; anything else keeps the earlier one.
				bool c = taskdef.Critical;

				if(selectedtask.CriticalOverride != null)
				{
					if(selectedtask.CriticalOverride.ToLower() == "true")
						c = true;
					else if(selectedtask.CriticalOverride.ToLower() == "false")
						c = false;
				}
				else if(overrideCriticalAttribute != null)
				{
					if(overrideCriticalAttribute.ToLower() == "true")
						c = true;
					else if(overrideCriticalAttribute.ToLower() == "false")
						c = false;
				}
				
				obj.Critical = c;
			}
			
			obj.Method = null;
			obj.Parameters = Parameters;

			// Multi-instance tasks need a suffix to tell instances apart; a suffix on a
			// single-instance task is ignored with a warning.
			if(taskdef.AllowMultipleInstances)
			{
				if(selectedtask.Suffix.Equals(string.Empty))
				{
					throw new System.ApplicationException("The task " + selectedtask.Name + " requires a suffix which was not supplied!");
				}
				obj.TaskNameSuffix = selectedtask.Suffix;
			}
			else
			{
				if(!selectedtask.Suffix.Equals(string.Empty))
				{
					DefaultLogger.WriteWarning("The task " + selectedtask.Name + " can not use a suffix! The supplied name will be omitted!");
				}			
			}

			// A duplicate composite name throws from the Hashtable inside AddSelectedTask.
			AddSelectedTask(obj);		
		}

		/// <summary>
		/// The new name is kept, so later saves and run logging use it.
		/// </summary>
		public void Save (String filename)
		{
			mFilename = filename;
			Save();
		}

		/// <summary>
		/// Serialises all task definitions with ToXml(false), reparses the text and saves it to
		/// mFilename.
		/// </summary>
		public void Save()
		{
			// A manager that has loaded no file has no name; that and an empty name are refused
			// below.
			if(mFilename == null)
			{
				mFilename = string.Empty;
			}
			
			if(mFilename == string.Empty)
			{
				throw new System.ApplicationException("Cannot save file without a valid file name!");
			}

			XmlDocument doc=new XmlDocument();
			doc.LoadXml(ToXml(false));
			doc.Save(mFilename);
		}


		/// <summary>
		/// Handles one task element of the selected-tasks document. It prefixes the name with the
		/// parent name and drops the task when its resolved run attribute is "false", unless run
		/// attributes are overridden. It takes a critical override from the resolved critical
		/// attribute, then adds one selection, or one per enumeration item when an enum name is
		/// given. Any error is rethrown wrapped with the task name.
		/// </summary>
		private void AddSelectedTaskFromXml(XmlNode item, 
			string enumname, 
			string OrderBy,
			string overrideCriticalAttribute)
		{
			System.Collections.Hashtable Parameters=null;
			System.Collections.Hashtable SubTaskParameters=null;
			SelectedTask selectedtask = new SelectedTask();
			string condition = string.Empty;

			string[] Enums=null;
			
			try
			{
				selectedtask.EnumTable = enumname;
			
				if(enumname.Length > 0)
				{
					// Nested foreach enum names arrive joined by "~", so "outer~inner" splits into
					// two; below, only whether Enums is null is used.
					Enums = enumname.Split('~');
				}
			
				bool AddThisTask = true;
                
                {
					selectedtask.Name=TaskHelper.GetAttributeValue(item, "name", "");
					if(mParentName.Length > 0)
					{
						selectedtask.Name = mParentName + "." + selectedtask.Name;
					}
				}

                if(AddThisTask)
                {
                    if(!mOverrideRunAttribute)
                    {
                        string run;
                        run = TaskHelper.GetAttributeValue(item, "run", "true");
                        run = mXMLProperties.ParseToLowest(run);
                    
						if(run == "false")
                        {
                            AddThisTask=false;
                            // The message waits in the static buffer until the next top-level Run
                            // logs it.
                            logBuffer += "[" + selectedtask.Name + "] will not start because its run property is set to false##%%";
                        }
                        else
                        {
                            AddThisTask=true;
                        }
                    }
					{
						string critical;
						critical = TaskHelper.GetAttributeValue(item, "critical", "");
						critical = mXMLProperties.ParseToLowest(critical);

						if(critical == "true")
						{
							selectedtask.CriticalOverride = "true"; 
						}
						else if(critical == "false")
						{
							selectedtask.CriticalOverride = "false";
						}
					}
                }

				if(AddThisTask)
                {
                    // Without an enumeration the task is added once, with parameters resolved
                    // without enum or suffix.
                    if(Enums == null)
                    {
                        Parameters = mXMLProperties.GetParameterTable(item, "", "");
                    
						XmlNode subtask = item.SelectSingleNode("subtasks");
						if(subtask != null)
						{
							SubTaskParameters = mXMLProperties.GetParameterTable(subtask, enumname, selectedtask.Suffix);
						}
					
						condition = TaskHelper.GetAttributeValue(item, "condition", "");
						if(condition != "")
						{
							// Only the first character is tested. A condition not starting with
							// "¤" is evaluated here at load time and can keep the task from being
							// selected; one starting with it is not evaluated here.
							int pos = condition.IndexOf("¤",0,1);
							if (pos == -1)
							{
								AddThisTask = mXMLProperties.EvaluateCondition(condition, enumname, selectedtask.Suffix);
							}
						}
						if(AddThisTask)
						{
							AddSelectedTask(selectedtask, Parameters, SubTaskParameters, overrideCriticalAttribute, condition);
						}
                    }
                    else
                    {
                        // Adds one selection per enumeration item, in OrderBy order. The same
                        // SelectedTask object is reused with its Suffix set to the item key, and
                        // AddSelectedTask copies the values it needs into each new worker.
                        List<EnumItem> eil = mXMLProperties.GetEnumItems(enumname, OrderBy);

                        foreach (EnumItem o in eil)
                        {
                            selectedtask.Suffix = o.key;
                            condition = TaskHelper.GetAttributeValue(item, "condition", "");

                            if (condition != "")
                            {
								// In this branch only a condition starting with "¤" is evaluated
								// now; the condition text is also passed on, so Run evaluates it
								// again for each instance at start time.
								if (condition.IndexOf("¤",0,1) > -1)
								{
									AddThisTask = mXMLProperties.EvaluateCondition(condition, enumname, selectedtask.Suffix);
								}
                            }

                            Parameters = mXMLProperties.GetParameterTable(item, enumname, selectedtask.Suffix);
                            if (AddThisTask)
                            {
                                XmlNode subtask = item.SelectSingleNode("subtasks");
                                if (subtask != null)
                                {
                                    SubTaskParameters = mXMLProperties.GetParameterTable(subtask, enumname, selectedtask.Suffix);
                                }
                                AddSelectedTask(selectedtask, Parameters, SubTaskParameters, overrideCriticalAttribute, condition);
                            }
                        }
                    }
				}
			}
			catch(Exception e)
			{
				throw new System.ApplicationException("Error while loading task " + selectedtask.Name, e);
			}
		}

		/// <summary>
		/// Reads selected task entries from the selected-tasks file or, in the recursive call, from
		/// a foreach node. Direct task and tasks/task children are added under the current enum
		/// name. Each foreach child builds an extended enum name and recurses with its own node as
		/// root. The override flag is stored here, both for this manager and statically.
		/// </summary>
		private void LoadSelectedTasks(string filename, string enumname, XmlNode root, bool overrideRunAttribute, string overrideCriticalAttribute)
		{
			string OrderBy = string.Empty;
			mOverrideRunAttribute = overrideRunAttribute;
			mpOverrideRunAttribute = overrideRunAttribute;

			try{
				if(filename.Length > 0)
				{
					mXSelected = AlbaZipLib.GetXml(filename);
				}
				if(root == null)
				{
					root = mXSelected.DocumentElement;
				}
				else
				{
					XmlNode n = root.Attributes.GetNamedItem("orderby");
					if(n != null)
					{
						OrderBy = n.Value.ToString();
					}
					
					XmlDocument snip = new XmlDocument();
					
					// Wrapping the inner XML lets the relative queries below see only this foreach
					// node's content: <foreach enum="E"><task name="a"/></foreach> becomes
					// <alba><task name="a"/></alba>.
					string xml = "<alba>" + root.InnerXml + "</alba>";
				
					snip.LoadXml(xml);
				
					root = snip.DocumentElement;
				
				}
				

				XmlNodeList NodeList = root.SelectNodes("task");
				foreach(XmlNode node in NodeList)
				{
					AddSelectedTaskFromXml(node, enumname, OrderBy, overrideCriticalAttribute);
				}

				//  <task /> or  <foreach />  can be directly below <tasks>-childs
				NodeList = root.SelectNodes("tasks/task");
				foreach(XmlNode node in NodeList)
				{
					AddSelectedTaskFromXml(node, enumname, OrderBy, overrideCriticalAttribute);
				}

				// "tasks/foreach" below root is preferred. "foreach" below root is used only when no
				// such node exists. Deeper ones are read by the recursion below.
				NodeList = root.SelectNodes("tasks/foreach");
				if(NodeList == null || NodeList.Count == 0)
					NodeList = root.SelectNodes("foreach");

                foreach (XmlNode node in NodeList)
                {
                    // A file foreach becomes an enum name of "%file%" plus the directory joined to
                    // the pattern, chained after the outer enum with "~". For example, outer "E",
                    // directory "in" and pattern "*.xml" give "E~%file%in" plus the path separator
                    // and "*.xml".
                    string enumFromForeach="";
					if(node.Attributes.GetNamedItem("file") != null)
					{
						string filenamepattern = node.Attributes.GetNamedItem("file").Value.ToString();

						string dir = "";
						if(node.Attributes.GetNamedItem("directory") != null)
						{
							dir = node.Attributes.GetNamedItem("directory").Value.ToString();
						}

						enumFromForeach = "%file%" + Path.Combine(dir, filenamepattern);
						if(enumname.Length > 0)
						{
							enumFromForeach = enumname + "~" + enumFromForeach;
						}
					}
					else
					{
						// An enum attribute supplies its name, chained after the outer one with
						// "~"; with neither a file nor an enum attribute, the recursive call gets
						// an empty enum name.
						ForEachItem fe = new ForEachItem();
                        if(node.Attributes.GetNamedItem("enum") != null)
                        {
                            enumFromForeach = node.Attributes.GetNamedItem("enum").Value.ToString();
							XmlNode orderby = node.Attributes.GetNamedItem("orderby");
							if(orderby != null)
							{
								fe.OrderBy = orderby.Value.ToString();
								
							}
							
							
							if(enumname.Length > 0)
							{
								enumFromForeach = enumname + "~" + enumFromForeach;
							}
                        }
                        else
                        {
                            if(node.Attributes.GetNamedItem("row.in.file") != null)
                            {
                                string rif = node.Attributes.GetNamedItem("row.in.file").Value.ToString();
                            }
                        }
					}
                    // An empty file name keeps mXSelected and goes straight to the given node.
                    LoadSelectedTasks("", enumFromForeach, node, overrideRunAttribute, overrideCriticalAttribute);
                }
				
			}
			catch(Exception e)
			{
				throw e;
			}	
		}

		/// <summary>
		/// Finds the first bracketed span and replaces every occurrence of it with enumkey:
		/// "in[E]/[E]" with key "k1" gives "ink1/k1". A closing bracket must follow the opening
		/// one.
		/// </summary>
		private string ReplaceEnumValue(string val, string enumtable, string enumkey)
		{
			string enuminvalue="";
			int ende=0;

			int start = val.IndexOf("[");

			if(start > -1)
			{
				ende = val.IndexOf("]", start);
				enuminvalue = val.Substring(start, ende - start + 1);
				val = val.Replace(enuminvalue, enumkey);
			}
			return val;
		}
		
		/// <summary>
		/// Uses the same file as both the dependency description and the selected-tasks list.
		/// </summary>
		public void Load(string dependencyfile, bool overrideRunAttribute)
		{
			mOverrideRunAttribute = overrideRunAttribute;
			Load(dependencyfile, dependencyfile, overrideRunAttribute);
		}

		/// <summary>
		/// The value is cast to LogLevelEnum and also applied to the shared DefaultLogger.
		/// </summary>
		public int loglevel
		{
			get {return mLogLevel;}
			set {
				DefaultLogger.LogLevel = (LogLevelEnum)value;
				mLogLevel = value;
			}
		}

		/// <summary>
		/// With a path, creates its folder and opens the shared logger, passing the static override
		/// flag; with null it closes the logger. Any failure is rethrown as an ApplicationException
		/// naming the file.
		/// </summary>
		public static void InitLogFile(string logfile, bool append, string header)
		{
			try
			{	
				
				if(logfile != null)
				{
					mCompleteLogPath = logfile;
					mLogPath = Path.GetDirectoryName(logfile);
				
					Directory.CreateDirectory(mLogPath);
					DefaultLogger.Init(mpOverrideRunAttribute,
						logfile, append,header);
				}
				else
				{
					DefaultLogger.Close();
				}
			}
			catch(Exception e)
			{
					throw new System.ApplicationException("Could not create log file " + logfile + ". " + e.Message);
			}
			
			
		}

		public static string logfile
		{
			get
			{
				return mCompleteLogPath;
			}
		}

		/// <summary>
		/// Uses the dependency file as its own selected-tasks list. When the path has no folder,
		/// the working folder falls back to AlbaZipLib.Directory, and the main overload sets it
		/// again the same way.
		/// </summary>
		public void Load(string dependencyfile, Hashtable properties, string ParentName, bool overrideRunAttribute, string overrideCriticalAttribute)
		{
			string selectedtasksfile = "";
			DefaultLogger.WriteDebug("Running tasks from file:" + dependencyfile);
			mOverrideRunAttribute = overrideRunAttribute;
			string wdPath = Path.GetDirectoryName(dependencyfile);
			if(wdPath.Length == 0)
			{
				mWorkingDirectory = AlbaZipLib.Directory;
			}
			Load(dependencyfile, dependencyfile, selectedtasksfile, properties, ParentName, overrideRunAttribute, overrideCriticalAttribute);
		}
		

		/// <summary>
		/// Order matters here. The task file and working folder come first, and the thread cap
		/// needs the loaded document. The parent name must be known before definitions are
		/// prefixed, XMLProperties needs the merged include document, and definitions must exist
		/// before selected tasks are matched against them. Every failure is rethrown wrapped with
		/// the file name.
		/// </summary>
		public void Load(string dependencyfile, string selectedtasks, string task, Hashtable properties, string ParentTaskName, bool overrideRunAttribute, string overrideCriticalAttribute)
		{
			try
			{
				mFilename = dependencyfile;

				string wdPath = Path.GetDirectoryName(mFilename);
				if(wdPath == "")
				{
					mWorkingDirectory = AlbaZipLib.Directory;

				}
				else
				{
					mWorkingDirectory = wdPath;
				}

				mXDoc = AlbaZipLib.GetXml(mFilename);
				
				SetMaxNumberOfThreads();

				// An explicit parent name wins over the name attribute of the root element.
				if(ParentTaskName.Length > 0)
				{
					mParentName = ParentTaskName;
				}
				else
				{
					mParentName = TaskHelper.GetAttributeValue(mXDoc.SelectSingleNode("./taskrunner"), "name", "");
				}
				LoadIncludes(dependencyfile, selectedtasks, properties);
				
				mXMLProperties = new XMLProperties(mXProperties, ROOTELEMENT, properties);
				
				XmlToObjects();

				LoadSelectedTasks(selectedtasks, "", null, overrideRunAttribute, overrideCriticalAttribute);
			
			}
			catch(Exception e)
			{
				throw new System.ApplicationException("Error while loading file " + dependencyfile, e);
			}
		}

		/// <summary>
		/// Fills the remaining arguments with no properties, no parent and no critical override.
		/// </summary>
		public void Load(string dependencyfile, string selectedtasks, bool overrideRunAttribute)
		{
			mOverrideRunAttribute = overrideRunAttribute;
			Load(dependencyfile, selectedtasks, "", null, "", overrideRunAttribute, null);
		}

		/// <summary>
		/// Builds definitions from XML text instead of a file; no tasks are selected.
		/// </summary>
		public void LoadXml(string xml)
		{
			XmlToObjects(xml);
		}

		/// <summary>
		/// Logs each task's collected result from the shared ThreadStatus.
		/// </summary>
		public void DumpStatusThreads()
		{
			ArrayList resultStatus = threadStatus.GetResultStatusArray();
			
			foreach(ThreadStatus.taskStatusStuct item in resultStatus)
			{
				DefaultLogger.WriteInformation(item.taskname + " was successful : " + item.terminatedSuccessfully.ToString());
			}
		}

		/// <summary>
		/// One property to write: name is the key taken from a task's run reference, such as
		/// "run.copy", and shallRun is its value.
		/// </summary>
		internal struct runProperties
		{
			internal string name;
			internal bool shallRun;
		}

		/// <summary>
		/// "true", in any case, makes taskToChange the run list and passes an empty not-run list;
		/// otherwise the roles swap. With a null taskToChange, "true" sets every task in the file
		/// to run and any other value sets every task not to run, because one null list with one
		/// empty list selects all tasks.
		/// </summary>
		public void SetAllRunProperties(string dst, string outputDirectory, string runProperty, ArrayList taskToChange)
		{
			if(runProperty.ToUpper() == "TRUE")
			{
				SetRunProperties(dst, outputDirectory, taskToChange, new ArrayList());
			}
			else
			{
				SetRunProperties(dst, outputDirectory, new ArrayList(), taskToChange);
			}
		}

		// Usage if all tasks are to be run given a task list
		// SetRunProperties(@"c:\temp\mapping3.xml", outputDir, taskList, null);
		// Usage if no task is to be run
		// SetRunProperties(@"c:\temp\mapping3.xml", outputDir, null, new ArrayList());
		// Usage if some tasks shall be run (taskToRun) and some shall not (taskToNotRun)
		// SetRunProperties(@"c:\temp\mapping3.xml", outputDir, taskToRun, taskToNotRun);
		public void SetRunProperties(string dst, string outputDirectory, ArrayList taskToRun, ArrayList taskToNotRun)
		{
			ArrayList runvalues = new ArrayList();
			XmlDocument runDoc=new XmlDocument();
			using(StreamReader sr = new StreamReader(dst))
				runDoc.Load(sr);
		
			ArrayList taskList = new ArrayList();
			if(taskToRun != null) taskList.AddRange(taskToRun);
			if(taskToNotRun != null) taskList.AddRange(taskToNotRun);
			
			// Set all task-run-properties that is not set
			XmlNodeList runlist = runDoc.SelectNodes("//task");
			if(runlist != null)
			{
				foreach (XmlNode xmlnode in runlist)
				{
					// All tasks are chosen when one list is null and the other empty; otherwise
					// only tasks named in either list are chosen.
					if((taskToRun == null && taskToNotRun != null && taskToNotRun.Count == 0) ||
						(taskToRun != null && taskToNotRun == null && taskToRun.Count == 0) ||
						taskList.IndexOf(xmlnode.Attributes.GetNamedItem("name").Value) >= 0)
					{
						XmlNode xmlnoderun = xmlnode.Attributes.GetNamedItem("run");
						
						if(xmlnoderun != null)
						{
							
							// A run value containing "$" is kept as a property reference; any
							// other value, such as run="false" on task "copy", becomes
							// "${run.copy}".
							if(xmlnoderun.Value.IndexOf("$")< 0)
							{
								xmlnoderun.Value = "${run." + xmlnode.Attributes.GetNamedItem("name").Value + "}";
							}
						}
						else
						{
							xmlnoderun = runDoc.CreateAttribute("run");
							xmlnoderun.InnerText = "${run." + xmlnode.Attributes.GetNamedItem("name").Value + "}";
							xmlnode.Attributes.Append((XmlAttribute)xmlnoderun);
						}	
						
						TaskManager.runProperties rp = new TaskManager.runProperties();
						// Strips the leading "${" and the trailing "}": "${run.copy}" has length
						// 11, so Substring(2, 8) gives "run.copy".
						rp.name = xmlnoderun.Value.Substring(2,xmlnoderun.Value.Length - 3);
						
						// A null run list marks every chosen task to run; otherwise only names in
						// that list run.
						if(taskToRun == null || ((taskToRun != null) && taskToRun.IndexOf(xmlnode.Attributes.GetNamedItem("name").Value)>=0))
						{
							rp.shallRun = true;
						}
						else
						{
							rp.shallRun = false;
						}
						
						runvalues.Add(rp);

						XmlNode subtask = xmlnode.SelectSingleNode("subtasks");
						if(subtask != null)
						{
							XmlNode subtasks = subtask.Attributes["filename"];
							if(subtasks != null)
							{
								string pathAndFilename = Path.Combine(outputDirectory, subtasks.Value);

								// The source is the parent of outputDirectory, matching a Remain
								// folder created below the working folder; an existing target is
								// left as is.
								if(!File.Exists(pathAndFilename))
								{
									// Copy file to outputfile
									string src = Path.Combine( Directory.GetParent(outputDirectory).ToString(), subtasks.Value);
									File.Copy(src, pathAndFilename, false);
									File.SetAttributes(pathAndFilename, FileAttributes.Normal);

									if(mOverrideRunAttribute)
									{
										SetAllRunProperties(pathAndFilename, outputDirectory, "true", null);
									}
								}
							}				
						}
					}
				}
			}

			// Set all global-properties
			runlist = runDoc.SelectNodes("//property");
			// Existing property elements whose key matches a collected name get that value.
			// Matched entries are removed so they are not added again below.
			if(runlist != null)
			{
				foreach (XmlNode node in runlist)
				{
					bool shallRun = true;
					bool found = false;
					XmlNode nName = node.Attributes.GetNamedItem("key");
					
					bool loop = true;
					// The scan restarts after each removal because an ArrayList enumerator fails
					// once the list changes; with duplicate entries for one key, the last one
					// removed decides the value.
					while(loop)
					{
						loop = false;
						foreach(TaskManager.runProperties rp in runvalues)
						{
							if(rp.name == nName.Value)
							{
								shallRun = rp.shallRun;
								found = true;
								runvalues.Remove(rp);
								loop = true;
								break;
							}
						}
					}
					
					if(found)
					{
						XmlAttribute nValue = (XmlAttribute) node.Attributes.GetNamedItem("value");
						if(nValue == null)
						{
							nValue = runDoc.CreateAttribute("value");
						}
						if(shallRun)
						{
							nValue.Value = "true";
						}
						else
						{
							nValue.Value = "false";
						}
						// Appending replaces any attribute of the same name already on the
						// element.
						node.Attributes.Append(nValue);
					}
				}
			}
		
			// Names with no existing property go into the first properties element, which is
			// created under the root when missing.
			XmlNode nProperties = runDoc.SelectSingleNode("//properties");
			if(nProperties == null)
			{
				nProperties = runDoc.CreateElement("properties");
				runDoc.DocumentElement.AppendChild(nProperties);
			}

			foreach(TaskManager.runProperties rp in runvalues)
			{
				XmlElement elem = runDoc.CreateElement("property");
				XmlAttribute attr = runDoc.CreateAttribute("key");
				attr.InnerText = rp.name;
				elem.Attributes.Append(attr);
			
				attr = runDoc.CreateAttribute("value");
				if(rp.shallRun)
					attr.InnerText = "true";
				else
					attr.InnerText = "false";
				
				elem.Attributes.Append(attr);
				nProperties.AppendChild(elem);
			}

			// When dst already lies in outputDirectory, the file is overwritten in place.
			string dirAndFilename =  Path.Combine(outputDirectory, Path.GetFileName(dst));
			runDoc.Save(dirAndFilename);
		}

		/// <summary>
		/// Writes resources, task groups and task definitions to an indented XML string. With
		/// writeRemainingTasks it writes the definitions of the workers in FailedTasks instead of
		/// all definitions.
		/// </summary>
		public string ToXml(bool writeRemainingTasks)
		{
			sw = new StringWriter();
			tw = new XmlTextWriter(sw);
			tw.Formatting = Formatting.Indented;
			tw.WriteStartDocument();
			tw.WriteStartElement(ROOTELEMENT);

			tw.WriteStartElement("resources");
			foreach (DictionaryEntry r in ResMgr.Resources)
			{
				WriteResource((Resource)r.Value);
			}
			tw.WriteEndElement();

			tw.WriteStartElement("taskgroups");
			foreach (DictionaryEntry t in TaskGroups)
			{
				WriteTaskGroup((TaskGroup)t.Value);
			}
			tw.WriteEndElement();

			tw.WriteStartElement("tasks");
			if(writeRemainingTasks)
			{
				foreach(WorkerThread item in FailedTasks)
				{
					WriteTaskDefinition(item.TaskDefinition);
				}
			}
			else
			{
				foreach (DictionaryEntry t in TaskDefinitions)
				{
					WriteTaskDefinition((TaskDefinition)t.Value);
				}
			}
			tw.WriteEndElement();

			tw.WriteEndElement();
			tw.WriteEndDocument();
			tw.Flush();
			tw.Close();
			sw.Flush();
	
			return sw.ToString();
		}

		/// <summary>
		/// The root's name attribute is required, and a missing one throws. A missing maxthreads
		/// falls back to 1, and a non-numeric one throws FormatException from Int32.Parse.
		/// </summary>
		private void SetMaxNumberOfThreads()
		{
			string maxthreads="1";
			try
			{
				string name = mXDoc.DocumentElement.Attributes.GetNamedItem("name").Value.ToString();
				try
				{
			
					maxthreads = mXDoc.DocumentElement.Attributes.GetNamedItem("maxthreads").Value.ToString();
				}
				catch
				{
					maxthreads = "1";
				}
				DefaultLogger.WriteDebug("Max threads:" + maxthreads);
				mTaskCounter = new TaskCounter(name, System.Int32.Parse(maxthreads));
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Short overload: no subtask file, parameters, run command or description, and a timeout
		/// of -1, meaning none.
		/// </summary>
		public void AddTaskDefinition(string taskname, string dependencies, string resources, 
			bool AllowMultipleInstances, string GroupName, string AssemblyName, 
			string TypeName, int RetryCount, ForEachItem ForEachItem, string ErrorMessage)
		{
			AddTaskDefinition(taskname, dependencies, resources, 
				AllowMultipleInstances, GroupName, AssemblyName, 
				TypeName, "", RetryCount, null, "", "", -1, ForEachItem, ErrorMessage);
		}

		public void AddTaskDefinition(string taskname, string dependencies, string resources, 
			bool AllowMultipleInstances, string GroupName, string AssemblyName, 
			string TypeName, string SubTaskFile, int RetryCount, ForEachItem ForEachItem, string ErrorMessage)
		{
			AddTaskDefinition(taskname, dependencies, resources, 
				AllowMultipleInstances, GroupName, AssemblyName, 
				TypeName, SubTaskFile, RetryCount,null, "", "", -1, ForEachItem, ErrorMessage);
		}

		/// <summary>
		/// For a foreach with an ordering (OrderBy neither empty nor "none"), adds an "orderedlist"
		/// dependency so each instance waits for its predecessor item: "a" becomes "a,orderedlist"
		/// and an empty list becomes "orderedlist". A duplicate task name makes Hashtable.Add
		/// throw; the exception is caught and printed to the console, so the first definition
		/// stays.
		/// </summary>
		public void AddTaskDefinition(string taskname, string dependencies, string resources, 
			bool AllowMultipleInstances, string GroupName, string AssemblyName, 
			string TypeName, string subtaskfile, int RetryCount, Hashtable parameters, string runningCommand, string description, long timeout, ForEachItem ForEachItem, string ErrorMessage)
		{
			try
			{
				if(ForEachItem != null)
				{
					if(ForEachItem.OrderBy != "" && ForEachItem.OrderBy != "none")
					{
						if(dependencies.IndexOf("orderedlist") == -1)
						{
							if(dependencies.Length > 0)
							{
								dependencies += ",orderedlist";
							}
							else
							{
								dependencies = "orderedlist";
							}
						}
					}
				}




				TaskDefinitions.Add(taskname, new TaskDefinition(taskname, dependencies, resources, 
					AllowMultipleInstances, GroupName, AssemblyName, TypeName, 
					subtaskfile, RetryCount, parameters, runningCommand, description, timeout, ForEachItem, ErrorMessage));
			}
			catch(Exception e)
			{	
				Console.WriteLine(e.ToString());
			}
		}

		/// <summary>
		/// A duplicate group name throws from Hashtable.Add.
		/// </summary>
		public TaskGroup AddTaskGroup(string name, string resources)
		{
			TaskGroup tg = new TaskGroup(name, resources, ResMgr);
			
			TaskGroups.Add(name, tg);
			return tg; 
		}

		public void AddResource(string name, int maxuse)
		{
			ResMgr.AddResource(name, maxuse);
		}

		#endregion


		#region internal operations

		private Hashtable SelectedTasks {get {return mSelectedTasks;}}	
		
		/// <summary>
		/// Fills the dependency and resource tables from the current definitions and selections
		/// through PrepareForRun.
		/// </summary>
		private void BuildDependencyTree()
		{
			PrepareForRun();
		}
		
		/// <summary>
		/// Finds selected workers by plain name, and a single-instance match returns at once. For a
		/// multi-instance task, an empty suffix collects every instance. A suffix with "~" returns
		/// the first instance sharing any "~"-separated part, so "a~b" matches "b~c" through "b".
		/// An equal suffix returns that instance, and any other instance is collected while the
		/// search goes on. Returns null, not an empty list, when nothing is found.
		/// </summary>
		ArrayList GetSelectedTasksByName(string taskname, string Suffix)
		{
			ArrayList alst = new ArrayList();
			foreach (DictionaryEntry item in SelectedTasks)
			{
				WorkerThread obj = (WorkerThread)item.Value;
				if(obj.Name.Equals(taskname))
				{
					if(obj.TaskDefinition.AllowMultipleInstances)
					{
						if(Suffix.Equals(string.Empty))
						{
							alst.Add(obj);
						}
						else if(Suffix.IndexOf("~") > -1)
						{
							string[] suffixes = Suffix.Split('~');
							string[] foundsuffixes = obj.TaskNameSuffix.Split('~');

							foreach(string s in foundsuffixes)
							{
								foreach(string prefix in suffixes)
								{
									if(prefix.Equals(s))
									{
										alst.Add(obj);
										return alst;
									}
								}
							}
						}
						else if(obj.TaskNameSuffix == Suffix)
						{
							alst.Add(obj);
							return alst;
						}
						else
						{
							alst.Add(obj);
						}
					}
					else
					{
						alst.Add(obj);
						return alst;
					}
				}
			}
			if(alst.Count == 0)
				return null;
			return alst;
		}

		/// <summary>
		/// A task with no resource list is always clear; otherwise the resource manager decides for
		/// its composite name, and any error is rethrown wrapped with that name.
		/// </summary>
		private bool IsAllResourcesClear(WorkerThread item)
		{
			try
			{
				if(item.TaskDefinition.Resources.Length > 0)
				{
					return (ResMgr.IsAllResourcesClearForUser(item.CompositeName));
				}
				else
				{
					return true;
				}
			}
			catch(Exception e)
			{
				throw new System.ApplicationException("Error while checking if all resources for task " + item.CompositeName + " was clear!", e);
			}
		}


		/// <summary>
		/// Subscribes this manager to the worker's events, keys the worker by composite name, and
		/// adds it to its task group when the definition names one.
		/// </summary>
		private void AddSelectedTask(WorkerThread item)
		{
			item.taskevent += new TaskEventHandler(item_taskevent);
			item.beforeStartEvent += new BeforeStartEventHandler(item_beforeStartEvent);
			mSelectedTasks.Add(item.CompositeName, item);
			if(item.TaskDefinition.GroupName != string.Empty)
			{
				TaskGroup tg = GetTaskGroupByName(item.TaskDefinition.GroupName);
				tg.AddTask(item);
			}
		}
			
		/// <summary>
		/// Adds to path an entry for each selected predecessor of one task instance. For each
		/// dependency of TaskName, selected predecessors are looked up by name and suffix. When
		/// none is selected, the search continues through that predecessor's own dependencies, so
		/// indirect predecessors still count. An instance never depends on itself, compared as
		/// "name(suffix)".
		/// </summary>
		private void GetDependencies(string TaskName, string CompositeNameSuffix, ForEachItem fei)
		{
			string seekedTaskNameComposite = TaskName + "(" + CompositeNameSuffix + ")";
			string dependentOn = string.Empty;
			ArrayList sobj = new ArrayList();
			try
			{
				foreach(DependencyEntry de in DependencyTree)
				{
					string cnsx = CompositeNameSuffix;

					if(de.task == TaskName)
					{
						dependentOn = de.dependentOnTask;

				
						// if cnsx=null dependent tasks will be filtered on their suffix
						// we don't want that for orderedlist
						if(CompositeNameSuffix.Length > 0)
						{
							// For an orderedlist dependency, the instance depends on the same task
							// for its enum item's ParentItemName: suffix "k2", whose item has
							// ParentItemName "k1", depends on TaskName + "(k1)". An empty
							// ParentItemName leaves no predecessor.
							int orderList = dependentOn.IndexOf("orderedlist");
							if(orderList > -1)
							{
								List<EnumItem> enumTable = mXMLProperties.GetEnumItems(fei.Enum, fei.OrderBy);
								foreach(EnumItem ei in enumTable)
								{
									if(ei.key == CompositeNameSuffix)
									{
										cnsx = ei.ParentItemName;
										break;
									}
								}
							
								if(cnsx.Equals(string.Empty))
								{
									dependentOn = "";
								}
								else
								{
									dependentOn = TaskName + "(" + cnsx + ")";
								}

								DependencyEntry newItem = new DependencyEntry("NOT USED", dependentOn, false);
								path.Add(newItem);
							}
						}

						sobj = GetSelectedTasksByName(dependentOn, cnsx);
					
						if (sobj != null)
						{
							foreach(WorkerThread item in sobj)
							{
								if(item.CompositeName != seekedTaskNameComposite)
								{
									DependencyEntry newItem = new DependencyEntry("NOT USED", item.CompositeName, de.RequireSuccess);
									path.Add(newItem);
								}
							}
						}
						else
						{
							GetDependencies(de.dependentOnTask, CompositeNameSuffix, fei);
						}
					}
				}
			}
			catch(Exception e)
			{
				throw e;
			}
		}	

		/// <summary>
		/// Reverse walk: adds to path, recursively, every selected task that depends on TaskName
		/// with the given suffix.
		/// </summary>
		private void GetDependentTasks(string TaskName, string CompositeNameSuffix)
		{
			foreach(DependencyEntry de in DependencyTree)
			{
				if(de.dependentOnTask == TaskName)
				{

					ArrayList
						sobj = GetSelectedTasksByName(de.task, CompositeNameSuffix);
				
					if (sobj != null)
					{
						foreach(WorkerThread item in sobj)
						{
							GetDependentTasks(de.task, CompositeNameSuffix);
							DependencyEntry newde = new DependencyEntry("NOT USED", item.CompositeName, de.RequireSuccess);
							path.Add(newde);
						}
					}
				}
			}
		}

		/// <summary>
		/// Splits each definition's dependencies into DependencyTree entries. A
		/// "[requiresuccess=false]" tail lets the task start even if that predecessor failed, so
		/// "prep[requiresuccess=false]" gives predecessor "prep" without the success requirement. A
		/// name ending with "." becomes empty, which is what PrepareDepString makes of an empty
		/// list under a parent name.
		/// </summary>
		private void CreateDependencyTree()
		{
			foreach (DictionaryEntry a in TaskDefinitions)
			{
				TaskDefinition td = (TaskDefinition)a.Value;
				if(td.GetDependenciesString() != string.Empty)
				{
					foreach (string it in td.Dependencies)
					{
						string temp = it;
						bool requireSuccess=true;
						if(temp != string.Empty)
						{
							int ind = temp.IndexOf("[");
							if(ind > -1)
							{
								int inde = it.IndexOf("]",ind);
								string subValue = it.Substring(ind + 1,  inde - ind - 1);
								temp = temp.Substring(0, ind);
								int equalpos = subValue.IndexOf("=");
								if(equalpos > -1)
								{
									string key = subValue.Substring(0, equalpos);
									string val = subValue.Substring(equalpos + 1);
									if(key == "requiresuccess" && val == "false")
									{
										requireSuccess = false;
									}
								}
							}
							if(temp.EndsWith("."))
								temp = "";

							DependencyTree.Add(new DependencyEntry(td.name, temp, requireSuccess));
						}
					}
				}
				else
				{
					DependencyTree.Add(new DependencyEntry(td.name, ""));
				}
			}
		}

		/// <summary>
		/// Only at Debug_f level: writes every DependencyTree pair to "&lt;parent
		/// name&gt;.dependencytree.txt" in the log folder, replacing any earlier file.
		/// </summary>
		private void DumpDependencyTreeToFile()
		{
			if(DefaultLogger.LogLevel == LogLevelEnum.Debug_f)
			{
				string fileName = Path.Combine(DefaultLogger.LogPath, mParentName + ".dependencytree.txt");
				StreamWriter writer = new StreamWriter(fileName,false,  System.Text.Encoding.UTF8);
				foreach (DependencyEntry item in DependencyTree)
				{
					writer.WriteLine(item.task + "," + item.dependentOnTask);

				}
				writer.Flush();
				writer.Close();
			}
		}

		/// <summary>
		/// For each selected worker, collects its predecessors into a fresh path and records them
		/// as edges from its composite name.
		/// </summary>
		private void CreateSelectedDependencies()
		{
			foreach (DictionaryEntry de in SelectedTasks)
			{
				WorkerThread item = (WorkerThread)de.Value;
				path = new ArrayList();
				GetDependencies(item.Name, item.TaskNameSuffix, item.TaskDefinition.ForEachItem);
				foreach(DependencyEntry dep in path)
				{
					SelectedDependencies.Add(new DependencyEntry(item.CompositeName, dep.dependentOnTask, dep.RequireSuccess));
				}
			}
		}

		/// <summary>
		/// Registers each selected worker's composite name as a user of every non-empty resource in
		/// its definition.
		/// </summary>
		private void CreateResourcesTable()
		{
			foreach (DictionaryEntry de in SelectedTasks)
			{
				string tname = de.Key.ToString();
				WorkerThread item = (WorkerThread)de.Value;
				if(item != null && item.TaskDefinition.GetResourceString() != string.Empty)
				{
					foreach(string s in item.TaskDefinition.Resources)
					{
						if(!s.Equals(string.Empty))
						{
							ResMgr.AddResourceUser(tname, s);
						}
					}
				}
			}
		}

		private void WriteResource(Resource item)
		{
			tw.WriteStartElement("resource");
			tw.WriteAttributeString("name", item.Name);
			tw.WriteAttributeString("maxusers", item.MaxUsers.ToString());
			tw.WriteEndElement();
		}

		private void WriteTaskGroup(TaskGroup item)
		{
			tw.WriteStartElement("taskgroup");
			tw.WriteAttributeString("name", item.Name);
			tw.WriteStartElement("resources");
			tw.WriteAttributeString("list", item.GetResourceString());
			tw.WriteEndElement();

			tw.WriteEndElement();
		}

		/// <summary>
		/// Attributes with empty values are left out, except allowMultipleInstances and retrycount,
		/// which are always written.
		/// </summary>
		private void WriteTaskDefinition(TaskDefinition item)
		{
			tw.WriteStartElement("task");
			if(item.name != "")
			{
				tw.WriteAttributeString("name", item.name);
			}
			tw.WriteAttributeString("allowMultipleInstances", item.AllowMultipleInstances?"true":"false");
			if(item.GroupName != "")
			{
				tw.WriteAttributeString("groupName", item.GroupName);
			}
			if(item.Assembly != "")
			{
				tw.WriteAttributeString("assembly", item.Assembly);
			}
			if(item.RunCommand != "")
			{
				tw.WriteAttributeString("run", item.RunCommand);
			}
			if(item.TypeName != "")
			{
				tw.WriteAttributeString("typename", item.TypeName);
			}
			tw.WriteAttributeString("retrycount", item.RetryCount.ToString());
			
			if(item.SubTaskFile != "")
			{
				tw.WriteStartElement("subtasks");
				tw.WriteAttributeString("filename", item.SubTaskFile);
				tw.WriteEndElement();
			}

			if(item.GetDependenciesString() != "")
			{
				tw.WriteStartElement("dependencies");
				tw.WriteAttributeString("list", item.GetDependenciesString());
				tw.WriteEndElement();
			}

			if(item.GetResourceString() != "")
			{
				tw.WriteStartElement("resources");
				tw.WriteAttributeString("list", item.GetResourceString());
				tw.WriteEndElement();
			}
			if(item.Description != "")
			{
				tw.WriteStartElement("description");
				tw.WriteString(item.Description);
				tw.WriteEndElement();
			}
			tw.WriteStartElement("parameters");
			foreach (DictionaryEntry p in item.Parameters)
			{
				tw.WriteStartElement("parameter");
				tw.WriteAttributeString("name", p.Key.ToString());
				tw.WriteAttributeString("value", p.Value.ToString());
				tw.WriteEndElement();
			}
			tw.WriteEndElement();
			tw.WriteEndElement();
		}

		/// <summary>
		/// Rebuilds mXProperties as a bare root element. It then appends copies of the enumerations
		/// and properties sections of every include file found for the task file and, when
		/// different, the selected-tasks file, in the order the resolver returns them. Load
		/// failures are rethrown naming the file.
		/// </summary>
		private void LoadIncludes(string dependencyfile, string selectedtasksfile, Hashtable properties)
		{
			string[] filenamelist, incFiles = new string[0];
			
			mXProperties = new XmlDocument();
			
			XmlNode newDocElement = mXProperties.CreateElement(ROOTELEMENT);
			mXProperties.AppendChild(newDocElement);

			// When both names are the same file, it is resolved once.
			if(dependencyfile != selectedtasksfile)
			{
				filenamelist = new string[2];
				filenamelist[0] = dependencyfile;
				filenamelist[1] = selectedtasksfile;
			}
			else
			{
				filenamelist = new string[1];
				filenamelist[0] = dependencyfile;
			}

			try
			{
				// One resolver gathers the includes of both files, and each call returns all that
				// it has gathered so far.
				IncludeResolver incres = new IncludeResolver();
				foreach (string filename in filenamelist)
				{
					try
					{
						incFiles = incres.GetIncludes(filename);
					}
					catch(Exception e)
					{
						throw e;
					}
				}

				// Only the list from the last GetIncludes call is used, which holds the includes
				// gathered for both files.
				foreach (string incfile in incFiles)
				{
					try
					{
						XmlDocument xdinc = AlbaZipLib.GetXml(incfile);

						XmlNode inc = null;
						
						XmlNode n=xdinc.SelectSingleNode("./taskrunner/enumerations");
						if(n != null)
						{
							inc = mXProperties.ImportNode(n, true);
							mXProperties.DocumentElement.AppendChild(inc);
						}

						n=xdinc.SelectSingleNode("./taskrunner/properties");				
						if(n != null)
						{
							inc = mXProperties.ImportNode(n, true);
							mXProperties.DocumentElement.AppendChild(inc);
						}
					}
					catch(Exception e)
					{
						throw new System.ApplicationException("Could not load the xml file:" + incfile.ToString(), e);
					}
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			return;
		}
		
		/// <summary>
		/// Creates resources, task groups, task definitions and events from mXDoc, in that order.
		/// Every task element at any depth becomes a definition, including those inside foreach
		/// nodes. Needs mXMLProperties and mParentName, which Load sets first.
		/// </summary>
		private void XmlToObjects()
		{
			try
			{
				XmlNodeList NodeList = mXDoc.SelectNodes("./taskrunner/resources/resource");
				foreach(XmlNode rnode in NodeList)
				{
					// name and maxusers must be present; a non-numeric maxusers throws from
					// Convert.ToInt32.
					string name = rnode.Attributes.GetNamedItem("name").Value.ToString();
					int maxusers = Convert.ToInt32(rnode.Attributes.GetNamedItem("maxusers").Value.ToString());
					AddResource(name, maxusers);
				}
				NodeList = mXDoc.SelectNodes("./taskrunner/taskgroups/taskgroup");
				foreach(XmlNode tgnode in NodeList)
				{
					string name = tgnode.Attributes.GetNamedItem("name").Value.ToString();
					XmlNode znode = tgnode.SelectSingleNode("resources");
					string list = znode.Attributes.GetNamedItem("list").Value.ToString();
					AddTaskGroup(name, list);
				}

				NodeList = mXDoc.SelectNodes("//task");
				foreach(XmlNode itemnode in NodeList)
				{
					AddTaskDefinitionFromXmlNode(itemnode);
				}

				NodeList = mXDoc.SelectNodes("./taskrunner/events/event");
				foreach(XmlNode eventnode in NodeList)
				{
					AddEventDefinitionFromXMLNode(eventnode);
				}
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Builds one TaskDefinition from a task element. Name and dependencies get the parent
		/// prefix, and assembly and subtask file names are resolved through the properties. The
		/// parent element's enum and orderby attributes fill the ForEachItem, with the enum's own
		/// order used when orderby is absent. A non-numeric retry value throws.
		/// </summary>
		private void AddTaskDefinitionFromXmlNode(XmlNode item)
		{
			System.Collections.Hashtable parameters=new Hashtable();
			ForEachItem forEachItem = new ForEachItem();

			string orderby=string.Empty;
			string dependencies=string.Empty;
			string resources= "";
			string retrycount="0";
			string description="";
			string subtaskfile="";
			long timeout = -1;
			string ErrorMessage="";
		
			string name = TaskHelper.GetAttributeValue(item,"name",null);
			if(mParentName.Length > 0)
			{
				name = mParentName + "." + name;
			}

			string groupname = TaskHelper.GetAttributeValue(item, "groupName", "");
			
			string allowmultipleinstances = TaskHelper.GetAttributeValue(item, "allowMultipleInstances", "false");
			string assemblyname = TaskHelper.GetAttributeValue(item, "assembly", "");
			string run = TaskHelper.GetAttributeValue(item, "run", "");

			retrycount = TaskHelper.GetAttributeValue(item, "retry", "0");
			int retry = Int32.Parse(retrycount);

			ErrorMessage = TaskHelper.GetElementValue(item, "ErrorMessage", "");

			if(assemblyname.Length > 0)
			{
				assemblyname = mXMLProperties.ParseToLowest(assemblyname);
			}
			
			string typename = TaskHelper.GetAttributeValue(item, "typename", "");

			// When the parent element has an enum attribute, this definition gets that enum;
			// otherwise the enum stays empty.
			XmlNode xmlParent = item.ParentNode;
			if(xmlParent != null)
			{
				string enumname = string.Empty;
				XmlNode nenum = xmlParent.Attributes.GetNamedItem("enum");
				if(nenum != null)
				{
					enumname = nenum.Value.ToString();
				}
				
				XmlNode norderby = xmlParent.Attributes.GetNamedItem("orderby");
				if(norderby != null)
				{
					orderby = norderby.Value.ToString();
				}
				else if(enumname.Length > 0)
				{
					orderby = mXMLProperties.GetOrderByForEnum(enumname);
				}
				
				forEachItem.Enum = enumname;
				forEachItem.OrderBy = orderby;
			}

			XmlNode nDescription = item.SelectSingleNode("description");
			if(nDescription != null)
			{
				description = nDescription.InnerXml;
			}

			XmlNode xmltimeout = item.SelectSingleNode("timeout");
			if(xmltimeout != null)
			{
				// A timeout element needs a seconds attribute; without the element the timeout
				// stays -1.
				timeout = Convert.ToInt32(xmltimeout.Attributes.GetNamedItem("seconds").Value);
			}

			XmlNode nSubTask = item.SelectSingleNode("subtasks");
			if(nSubTask != null)
			{
				subtaskfile = nSubTask.Attributes.GetNamedItem("filename").Value.ToString();
				subtaskfile = mXMLProperties.ParseToLowest(subtaskfile);
			}

			bool b;
			if(allowmultipleinstances.ToLower() == "true")
			{
				b = true;
			}
			else
			{
				b=false;
			}
			
			nDescription = item.SelectSingleNode("resources");

			if(nDescription != null)
			{
				resources = nDescription.Attributes.GetNamedItem("list").Value.ToString();
			}
			nDescription = item.SelectSingleNode("dependencies");
			
			if(nDescription != null)
			{
				dependencies = nDescription.Attributes.GetNamedItem("list").Value.ToString();
				dependencies = PrepareDepString(dependencies);
			}
			
			XmlNodeList parmList = item.SelectNodes("parameters/parameter");
			if(parmList != null)
			{
				parameters = new Hashtable();
				foreach (XmlNode p in parmList)
				{
					bool addThisParameter = true;
					string paramname = TaskHelper.GetAttributeValue(p, "name", null);
					string val = TaskHelper.GetAttributeValue(p, "value", "");

					string cond = TaskHelper.GetAttributeValue(p, "condition", "");
					// A parameter's condition is evaluated once at load time, without enum or
					// suffix, and a false one leaves the parameter out. A duplicate parameter name
					// throws from Hashtable.Add.
					if(cond.Length > 0)
					{
						addThisParameter = mXMLProperties.EvaluateCondition(cond, "", "");
					}
					if(addThisParameter)
					{
						parameters.Add(paramname, val);
					}
				}
			}

			AddTaskDefinition(name, dependencies, resources, 
				b, groupname, assemblyname, typename, 
				subtaskfile, retry, parameters, run, description, timeout, forEachItem, ErrorMessage);

		}
		
		/// <summary>
		/// Creates one event from its name and every subtasks filename, each resolved through the
		/// properties; Run matches the name case-insensitively.
		/// </summary>
		private void AddEventDefinitionFromXMLNode(XmlNode item)
		{
			string eventName = TaskHelper.GetAttributeValue(item, "name", "");

			XmlNodeList subTasksList = item.SelectNodes("subtasks");
			string[] subTasksFilesArray = new string[subTasksList.Count];
			int noOfSubTasks=0;
			foreach(XmlNode n in subTasksList)
			{
				string file = n.Attributes.GetNamedItem("filename").Value.ToString();
				file = mXMLProperties.ParseToLowest(file);
				string dir = Path.GetDirectoryName(file);
				
				subTasksFilesArray[noOfSubTasks++] = file;

				
			}
			EventDefinitions.Add(new EventDefinition(eventName, subTasksFilesArray));

		}

		/// <summary>
		/// Prefixes each comma-separated dependency with the parent name: parent "P" and
		/// "a,b[requiresuccess=false]" give "P.a,P.b[requiresuccess=false]". An empty list under a
		/// parent gives "P.", which CreateDependencyTree turns into no predecessor. Without a
		/// parent name, the text is returned unchanged.
		/// </summary>
		private string PrepareDepString(string dep)
		{
			string[] deparr;
			string res = dep;
			if(mParentName.Length > 0)
			{
				res = "";
				deparr = dep.Split(',');
				for(int i = 0; i < deparr.Length; i++)
				{
					deparr[i] = mParentName + "." + deparr[i];
					res = res + deparr[i] + ",";
				}
				res = res.Substring(0, res.Length - 1);
			}
			return res;
		}


		private void XmlToObjects(string xml)
		{
			// A manager that has loaded no file yet takes its name and properties from this xml.
			mXDoc = new XmlDocument();
			mXDoc.LoadXml(xml);
			// mParentName is null only before any Load; a later Load replaces it.
			if(mParentName == null)
				mParentName = TaskHelper.GetAttributeValue(mXDoc.SelectSingleNode("./taskrunner"), "name", "");
			if(mXMLProperties == null)
				mXMLProperties = new XMLProperties(mXDoc, ROOTELEMENT, null);
			XmlToObjects();
		}

		/// <summary>
		/// Asks every running worker to cancel; it does not wait for them.
		/// </summary>
		private void StopRunningTasks()
		{
			foreach (DictionaryEntry de in SelectedTasks)
			{
				WorkerThread item = (WorkerThread)de.Value;
				if(item.Running)
				{
					item.RequestCancel();
				}
			}
		}

		/// <summary>
		/// The dependency tree must exist before CreateSelectedDependencies walks it.
		/// </summary>
		private void PrepareForRun()
		{
			CreateDependencyTree();
			CreateResourcesTable();
			CreateSelectedDependencies();
			DumpDependencyTreeToFile();
		}

		private void RunTask(WorkerThread item)
		{
            item.StartThread(mXMLProperties.Properties, mOverrideRunAttribute);
		}

		/// <summary>
		/// Decides, under the instance lock, whether a worker may start now: all its resources must
		/// be clear, every selected predecessor must be complete, and the thread cap must not be
		/// reached. If a complete predecessor neither succeeded nor had a false condition and the
		/// edge requires success, the worker is marked with PredescessorFailed and false is
		/// returned. Predecessors outside the selected tasks are ignored.
		/// </summary>
		private bool CanStartTask(WorkerThread item)
		{
			Monitor.Enter(this);

			try
			{
				if(IsAllResourcesClear(item))
				{

					foreach (DependencyEntry de in SelectedDependencies)
					{
						if(de.task == item.CompositeName)
						{
							{
								WorkerThread itemm = GetSelectedTaskByCompositeName(de.dependentOnTask);
								if(itemm != null)
								{
									// A predecessor not yet complete keeps this task waiting.
									// Finishing workers add to CompleteTasks under its lock.
									bool complete;
									lock(CompleteTasks)
										complete = CompleteTasks.Contains(itemm.CompositeName);
									if(!complete)
									{
										return false;
									}
									else
									{
										if(itemm.SuccessLevel == SuccessLevelENUM.Success ||
											itemm.SuccessLevel == SuccessLevelENUM.ConditionEvaluatedToFalse ||
											de.RequireSuccess == false)
										{
										}
										else
										{
											item.PredescessorFailed();
											return false;
										}
									}
								}
							}
						}
					}
				
					// The cap check comes last, after resources and predecessors have passed.
					Monitor.Enter(mTaskCounter);
					if(!mTaskCounter.CanStartMoreTasks)
					{
						Monitor.Exit(mTaskCounter);
						return false;
					}
					else
					{
						Monitor.Exit(mTaskCounter);
					}
					
				}
				else
				{
					return false;
				}
				return true;

			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Monitor.Exit(this);
			}
		}


		#endregion
	}
}
