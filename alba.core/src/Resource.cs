/*
 * Tracks one named resource that can be shared by counted users or held exclusively by one lock
 * owner. Lock refuses while any use is counted or while another owner holds the lock.
 */
using Framework.Utilities.Logging;

namespace alba.core
{
	public class Resource
	{
		public string Name;
		public int MaxUsers;
		public int CurrentUseCount;
	
		private bool mIsLocked;
		
		public string LockedBy
		{
			get{return mLockedByUser;}
		}
		private string mLockedByUser=string.Empty;
		
		public bool IsLocked
		{
			get
			{
				return mIsLocked;
			}
		}
		
		public Resource(string Name,int MaxUsers)
		{
			this.Name=Name;
			this.MaxUsers=MaxUsers;
			CurrentUseCount=0;
			mIsLocked=false;
			mLockedByUser=string.Empty;
		}
		
		/// <summary>
		/// A repeat lock by the current owner succeeds even while uses are counted.
		/// </summary>
		public bool Lock(string user)
		{
			if (mLockedByUser==user)
			{
				return true;
			}
			if (IsInUse())
			{
				return false;
			}
			mIsLocked=true;
			mLockedByUser=user;
			return true;
		}
		
		public bool IsInUse()
		{
			if (CurrentUseCount!=0)
			{
				return true;
			}
			if (IsLocked)
			{
				return true;
			}
			return false;
		}
		
		public void IncreaseUseCount()
		{
			CurrentUseCount++;
		}
		
		public void DecreaseUseCount()
		{
			CurrentUseCount--;
		}
		
		
		/// <summary>
		/// Only the owner recorded by Lock can release it. Any other name returns false and leaves
		/// the lock in place.
		/// </summary>
		public bool Unlock(string user)
		{
			if (mLockedByUser==user)
			{
				mLockedByUser=string.Empty;
				mIsLocked=false;
				return true;
			}
			return false;
		}
	}
}
