using System;
using System.Collections;
using System.Threading;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using Framework.Utilities.Logging;
using alba.core.tasks;

namespace alba.core
{
    /// <summary>
    /// Common task event handler
    /// </summary>
    public delegate void TaskEventHandler(WorkerThread sender, TaskEventArgs e);

    /// <summary>
    /// Fail reason codes that indicate why a task failed
    /// </summary>
    public enum FailReasonCodeENUM
    {
        None = 0,
        InternalException = 1,
        /// <summary>
        /// Set when a dependency failed, so the task was finished without running.
        /// </summary>
        PredescessorFailed = 2,
    }

    /// <summary>
    /// Anyone who whant's to vote before the task starts mus use this
    /// interface
    /// </summary>
    internal interface IBeforeStartEventRespons
    {
        /// <summary>
        /// Approval needs no action; only VoteNotOk has an effect.
        /// </summary>
        void VoteOk();

        void VoteNotOk();
    }

    /// <summary>
    /// The worker thread class is used to carry tasks.
    /// </summary>
	public class WorkerThread : IBeforeStartEventRespons
	{
        /// <summary>
        /// Properties in XML (local description of what a task names)
        /// </summary>
        private XMLProperties mXmlProperties;

        /// <summary>
        /// XML property for the task definition
        /// </summary>
        public TaskDefinition TaskDefinition;

        /// <summary>
        /// For sending properties to subtasks. These are possible overrulled in start().
        /// </summary>
        public Hashtable SubTaskParameters;

        /// <summary>
        /// Critical or not?
        /// </summary>
        private bool mCritical=true;

        /// <summary>
        /// Overload run attribute from XML and force running of the task
        /// </summary>
        private bool mOverrideRunAttribute;

        /// <summary>
        /// Method name
        /// </summary>
        private TaskStartDelegate method;

        /// <summary>
        /// Success level enum
        /// </summary>
        private SuccessLevelENUM mSuccessLevel=SuccessLevelENUM.Unknown;

        /// <summary>
        /// The thread
        /// </summary>
        private Thread theThread;

        /// <summary>
        /// Used when task are started multiple times (cloning)
        /// </summary>
        private string mSuffix;

        /// <summary>
        /// Used when task are started multiple times (cloning)
        /// </summary>
        public string TaskNameSuffix=string.Empty;

        /// <summary>
        /// When using XML-XSD names is replaced via this name tables
        /// Format: xsdname=enumname;
        /// </summary>
        private string mEnumTable;

        /// <summary>
        /// Name of the task
        /// </summary>
        private string mName;

		/// <summary>
		/// Condition is evaluated before the task is allowed to start.
		/// </summary>
		private string mCondition;

        /// <summary>
        /// If the task terminates with a exception.
        /// </summary>
        private Exception mException;

        /// <summary>
        /// Status of the task.
        /// </summary>
        private TaskStatusENUM mStatus;

        /// <summary>
        /// In case the task failes
        /// </summary>
        private FailReasonCodeENUM mFailReasonCode;

        /// <summary>
        /// Set when a voter cancels the start of the task.
        /// </summary>
        private bool mCancelBeforeStart;

        /// <summary>
        /// Task system properties (url, and so on)
        /// </summary>
        private Hashtable mProperties;

        /// <summary>
        /// Tasks parameters
        /// </summary>
        private Hashtable mParameters;

		
        /// <summary>
        /// Start time
        /// </summary>
        private long mStartTime;

        /// <summary>
        /// End-time, when task is completed
        /// </summary>
        private long mEndTime;
		

        /// <summary>
        /// Event handler
        /// </summary>
        public event TaskEventHandler taskevent;


        /// <summary>
        /// Event handler
        /// </summary>
        public event BeforeStartEventHandler beforeStartEvent;

		
        /// <summary>
        /// Status object where the result of the task is recorded.
        /// </summary>
        private ThreadStatus mThreadStatus;
        
		public void VoteOk()
        {
			//Voting done...
        }

        public void VoteNotOk()
        {
            mCancelBeforeStart = true;
        }

        /// <summary>
        /// Retry count
        /// </summary>
        public int RetryCount
        {
            // Reads the shared TaskDefinition, which PrepareForRetry decrements.
            get { return this.TaskDefinition.RetryCount; }
        }

        /// <summary>
        /// Suffix, used for cloning scenarios.
        /// </summary>
        /// <remarks>Alba support cloning by the re-use of XML templates. A
        /// suffix will be suffixed behind the tasks name. And the 
        /// enumtable transformation will also be carried out on the template.
        /// This is used by the messaging framework.
        /// </remarks>
        public string Suffix
        {
            get { return mSuffix; }
            set { mSuffix = value; }
        }

        /// <summary>
        /// If XML-XSD is transformed an enumation table is needed to
        /// properly replace the transformed enumration-names (XSD) with
        /// the correct enumrations.
        /// 
        /// Format: XSDNAME=ENUMNAME;
        /// </summary>
        public string EnumTable
        {
            get { return mEnumTable; }
            set { mEnumTable = value; }
        }

		/// <summary>
        /// Get method name
        /// </summary>
		public string MethodName
		{
			get
			{
                if (method != null)
                {
                    return method.Method.Name;
                }
            
                return "";
            }

        }		

		/// <summary>
		/// Get and set the task definition parameters.
		/// </summary>
		public Hashtable Parameters
		{
			get
			{
				return mParameters;
			}

			set
			{
				mParameters=value;
			}
		}

		/// <summary>
		/// To exectute a .NET method
		/// </summary>
		public TaskStartDelegate Method
		{
			get
			{
				return method;
			}

			set
			{
				method=value;
			}
		}


		public FailReasonCodeENUM FailReasonCode
		{
			get
			{
				return mFailReasonCode;
			}
		}


        /// <summary>
        /// Uses up one retry and resets the state so StartThread can run the task again; the
        /// NotStarted change raises taskevent.
        /// </summary>
        public void PrepareForRetry()
        {
            this.TaskDefinition.RetryCount--;
            mFailReasonCode = FailReasonCodeENUM.None;
            Status = TaskStatusENUM.NotStarted;
        }

		public SuccessLevelENUM SuccessLevel
		{
			get
			{
				return mSuccessLevel;
			}
		}


		public long StartTime
		{
			get
			{
				return mStartTime;
			}
		}


		public TaskStatusENUM Status
		{
			get
			{
				return mStatus;
			}

			set
			{
				// Guard keeps listeners from getting duplicate events for an unchanged status.
				if (mStatus!=value)
				{
					mStatus=value;

					if (this.taskevent!=null)
					{
						// Runs on whichever thread sets Status, the worker thread included for
						// Finished.
						this.taskevent(this,new TaskEventArgs(mStatus));
					}
				}
			}
		}


        public string CompositeName
        {
            get
            {
                if (!TaskNameSuffix.Equals(string.Empty))
                {
                    // Example: Name "Load" with suffix "2" gives "Load(2)".
                    return Name + "(" + TaskNameSuffix + ")";
                }
                else
                {
                    return Name;
                }
            }
        }


        /// <summary>
        /// If the task is a critical one. This means if this task fails,
        /// The tasks which had a dependency on it shall not start.
        /// </summary>
		public bool Critical
		{
			get
			{
				return mCritical;
			}

			set
			{
				mCritical=value;
			}
		}


        /// <summary>
        /// Properties, which are currently loaded. This could eventually
        /// be the properties of the task!
        /// </summary>
		public XMLProperties Properties
		{
			get
			{
				return mXmlProperties;
			}

			set
			{
				mXmlProperties=value;
			}
        }


        /// <summary>
        /// So the task only starts when the condition is true. The condition
        /// must be evaluated with the GlobalProperties.getProperty()
        /// 
        /// True   = "1"
        /// False  = "0"
        /// 
        /// Example,  Condition="¤{CD}==1" = the task is not started if the
        /// value from GlobalProperties.getProperty("CD") is not 1.
        /// 
        /// Changed: '¤' tag must be used to replace the '$' tag to allow
        /// 'getting' of value from global properties.
        /// 
        /// Note that is is also possible to use the condition with the
        /// property functions as string-eq et al. The problem thought is
        /// that the result must be evaluated as strings, which is not
        /// currently possible.
        /// </summary>
		public string Condition
		{
			get
			{
				// Expands every ¤{...} reference on each read, so the value follows current global
				// properties.
				if(mCondition.Length>0)
				{
					return ParseParameterValue(mCondition);
				}
				else
				{
					return mCondition;
				}
			}

			set
			{
				mCondition=value;
			}
		}


		public string Name
		{
            get { return mName; }
            set { mName=value; }
        }


        /// <summary>
        /// The last exception thrown by the task
        /// </summary>
		public Exception Exception
		{
			get
			{
				return mException;
			}
		}


		public bool Running
		{
			get
			{
				return Status == TaskStatusENUM.Running;
			}
		}


		public bool Finished
		{
			get
			{
				return Status == TaskStatusENUM.Finished;
			}
		}


		/// <summary>
		/// Voters run synchronously first; one VoteNotOk leaves the task NotStarted and no thread
		/// is created.
		/// </summary>
		/// <returns>Whether the thread was started.</returns>
		public bool StartThread(Hashtable properties,bool overrideRunAttribute)
		{
			mProperties=properties;
			mOverrideRunAttribute=overrideRunAttribute;

            if (beforeStartEvent!=null)
			{
                beforeStartEvent(this);
            }

			//ONLY IF UNCANCELED...
			if (mCancelBeforeStart==false)
			{
				lock(this)
				{
					// Status goes to Running before the thread starts, so observers never see a
					// started thread still marked NotStarted.
					Status=TaskStatusENUM.Running;
					theThread=new Thread(new ThreadStart(this.start));
					theThread.Start();                    
				}
			}

			//...AFTER WE HAVE ALL OUR REQUESTS DONE.
			bool started=mCancelBeforeStart==false;
			mCancelBeforeStart=false;
			return started;
		}

		public void Stop()
		{
			// Throws if StartThread never created a thread.
			theThread.Abort();
		}

        public void RequestCancel()
        {
            if (theThread.IsAlive)
            {
                theThread.Abort();
            }
        }

        /// <summary>
        /// The time it took to run the task
        /// </summary>
        public TimeSpan RunTime
        {
            // Ticks are 100 ns units; ten million ticks give one second.
            get { return new TimeSpan(mEndTime - mStartTime); }
        }

            public ThreadStatus AssociatedStatusObject
            {
                get
                {
                    return mThreadStatus;
                }

                set
                {
                    mThreadStatus=value;
                }
            }


    
        /// <summary>
        /// Task routine itself.
        /// </summary>
        private void start()
		{
            try
            {
                // Names the thread so log lines written from it can be told apart by task.
                Thread.CurrentThread.Name = CompositeName;
                DefaultLogger.WriteInformation("[STARTED]");

                // Entries buffered by TaskManager are taken and the buffer emptied in one step,
                // then split on "##%%" and written as warnings from this thread.
                string[] dTraceEnts = Regex.Split(Interlocked.Exchange(ref TaskManager.logBuffer, ""), "##%%");
                foreach (string dTrace in dTraceEnts)
                    if (dTrace != "")
                        DefaultLogger.WriteWarning(dTrace);

                // Parameters are resolved before timing starts, so RunTime leaves out their
                // lookup.
                Hashtable paramtable = GetParamters();

                mStartTime = DateTime.Now.Ticks;

                // Start the XML task.
                if (!this.TaskDefinition.Assembly.Equals(string.Empty))
                {
                    // Relative to the application base folder, not the current directory.
                    string assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.TaskDefinition.Assembly);
                    Assembly assemblyLoaded = Assembly.LoadFrom(assemblyPath);
                    DefaultLogger.WriteDebug("Assembly " + assemblyPath + " successfully loaded.");

                    Type type = assemblyLoaded.GetType(this.TaskDefinition.TypeName);

                    if (type == null)
                    {
                        throw new ApplicationException("type " + this.TaskDefinition.TypeName + " in assembly " + this.TaskDefinition.Assembly + " not found.");
                    }

                    ITask task = null;

                    // Separate exception handling to make debugging easier
                    try
                    {
                        task = (ITask)assemblyLoaded.CreateInstance(this.TaskDefinition.TypeName);
                    }
                    catch (System.InvalidCastException e)
                    {
                        DefaultLogger.WriteWarning("Cast exception, task implementation error(?), is the task implementing the ITask functions?");
                        // Rethrown to the outer handler, which records the failure.
                        throw e;
                    }

                    try
                    {
                        task.Start(mProperties, paramtable);
                    }
                    catch (System.NullReferenceException e)
                    {
                        DefaultLogger.WriteError("It seems that a parameter for task: " + this.CompositeName + " is missing.", e);
                        throw e;
                    }
                    catch (Exception ex)
                    {
                        DefaultLogger.WriteError("Error: " + this.CompositeName + ". Reason: " + ex.Message, null);
                        throw ex;
                    }

                    this.mSuccessLevel = SuccessLevelENUM.Success;
                }
                else if (!this.TaskDefinition.SubTaskFile.Equals(string.Empty))
                {
                    RunFromXML runner = new RunFromXML("", this.TaskDefinition.SubTaskFile);
                    // Passes the composite name and Critical as text so the nested run inherits
                    // them.
                    runner.Start(CompositeName, SubTaskParameters, mOverrideRunAttribute, Critical.ToString());

                    this.mSuccessLevel = SuccessLevelENUM.Success;
                }
                // If assembly and function has been detected
                else
                {
                    // Only logged; the call below then throws, which the outer catch records as a
                    // failure.
                    if (method == null)
                    {
                        DefaultLogger.WriteError("Error: " + this.CompositeName + ", function name:" + this.TaskDefinition.TypeName + ". Is it a missing '@' in typename or missing the assembly information?", null);
                    }

                    method();
                    this.mSuccessLevel = SuccessLevelENUM.Success;

                }
            }
            catch (System.Exception e)
            {
                // Every failure, including a failed load, ends as Failed with InternalException
                // and does not leave the thread.
                mException = e;
                mFailReasonCode = FailReasonCodeENUM.InternalException;
                mSuccessLevel = SuccessLevelENUM.Failed;
            }
            finally
            {
                mEndTime = DateTime.Now.Ticks;
                // Recorded under the plain name, not the composite one; must come before Status so
                // listeners see the result already stored.
                this.mThreadStatus.SetStatus(mName, mSuccessLevel == SuccessLevelENUM.Success);
                this.Status = TaskStatusENUM.Finished;
            }
        }

        /// <summary>
        /// Called when a task condition evaluates to false. Sucesslevel will is gracefully finished
        /// </summary>
        public void MarkConditionEvaluatedToFalse()
        {
            // Does not touch ThreadStatus, so GetStatus stays -1 for this task.
            mSuccessLevel = SuccessLevelENUM.ConditionEvaluatedToFalse;
            this.Status = TaskStatusENUM.Finished;
        }

        /// <summary>
        /// Parse current XML properties to find declaration of property
        /// </summary>
        /// <param name="parametervalue"></param>
        /// <returns></returns>
        private string ParseParameterValue(string parametervalue)
        {
            //This parameter currently declares a property
            int iFirstChar = parametervalue.IndexOf(@"¤{");
            // Replaces the first ¤{name}: name is looked up in the XML properties, that setting is
            // read from GlobalProperties, and the recursion handles the remaining references.
            // Example: "¤{CD}==1" becomes "1==1" when the setting resolves to "1". A missing "}"
            // makes Substring throw.
            if (iFirstChar > -1)
            {
                int iLastChar = parametervalue.IndexOf(@"}", iFirstChar);
                string propertyValue = parametervalue.Substring(iFirstChar + 2, iLastChar - (iFirstChar +2));

                string settingValue = string.Empty;
                Hashtable attributes = new Hashtable();
                mXmlProperties.GetPropertyValue(propertyValue, this.EnumTable, this.Suffix, out settingValue, out attributes);

                //Get the global properties
                string replaceValue = GlobalProperties.GetProperty(settingValue);

                //Replace the parameter-value with the value from the global properties.
                parametervalue = parametervalue.Replace(parametervalue.Substring(iFirstChar, iLastChar - iFirstChar + 1), replaceValue);

                //Check the same thing over. So that evaluate more than one
                //value
                parametervalue = ParseParameterValue(parametervalue);
            }

            return parametervalue;
        }

        /// <summary>
        /// Replaces $xx$ constructs with the one in paramtable
        /// </summary>
        /// <returns></returns>

        private Hashtable GetParamters()
        {
            // Builds a new table each run; mParameters itself is left unchanged.
            Hashtable paramhash = new Hashtable();

            // Throws if Parameters was never set.
            foreach (DictionaryEntry entry in mParameters)
            {
                string value = entry.Value.ToString();
                int iFirstChar = value.IndexOf(@"¤{");

                //Replace property value in parameter.
                //E.g. with values like "¤{CD}"
                if (iFirstChar > -1)
                {
                    // Only ¤{...} values go through XML and global properties; ${...} values read
                    // the system properties passed to StartThread.
                    value = ParseParameterValue(value);
                    paramhash.Add(entry.Key, value);
                }
                else
                {
                    //Find starting ${
                    int x = value.IndexOf(@"${", 0);
                    if (x > -1)
                    {
                        //Find ending }
                        int y = value.IndexOf(@"}", x);
                        // An unclosed "${" drops the parameter entirely.
                        if (y > -1)
                        {
                            // Example: "${url}" looks up key "url"; text around the reference is
                            // discarded.
                            string propertyValue = value.Substring(x + 2, y - x - 2);
                            // A missing key throws here, failing the task before it starts.
                            string valueval = mProperties[propertyValue].ToString();
                            paramhash.Add(entry.Key, valueval);
                        }
                    }
                    else
                    {
                        paramhash.Add(entry.Key, entry.Value);
                    }
                }
            }

            return paramhash;
        }

        /// <summary>
        /// Called in cases where a task predecessor has failed
        /// </summary>
        internal void PredescessorFailed()
        {
            // Finishes without running; the Finished change is what notifies listeners, and
            // ThreadStatus is not updated.
            mFailReasonCode = FailReasonCodeENUM.PredescessorFailed;
            mSuccessLevel = SuccessLevelENUM.Failed;
            this.Status = TaskStatusENUM.Finished;
        }
	}
}
