/*
 * Holds a chosen task's name, suffix, condition, subtask parameters and overrides as plain
 * settable values.
 */
using System.Collections;

namespace alba.core
{
	public class SelectedTask
	{
		public string Name;
		private string mSuffix=string.Empty;
		public string Condition=string.Empty;
		public Hashtable SubTaskParameters;
		private string mCritical;
		private string mEnumTable;

		public string EnumTable
		{
			get{return mEnumTable;}
			set{mEnumTable=value;}
		}
		public string Suffix
		{
			get{return this.mSuffix;}
			set{this.mSuffix=value;}
		}

		/// <summary>
		/// Name "load" with Suffix "a" gives "load_a"; an empty Suffix gives just the name.
		/// </summary>
		public string CompositeName
		{
			get
			{
				if(this.Suffix.Length>0)
					return this.Name+"_"+this.Suffix;
				return this.Name;
			}
		}

		public string CriticalOverride
		{
			get 
			{ 
				return mCritical;
			}
			set 
			{ 
				mCritical = value;
			}
		}
	}
}
