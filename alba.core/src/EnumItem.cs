/*
 * Holds one enumeration entry: its key, its numeric value, its position in the XML, and, after
 * sorting, the key of the item sorted just before it.
 */
namespace alba.core
{
	public class EnumItem
	{
		public string key;
		private int mValue;
		private int mSequence;
		private string mParentItemName = string.Empty;

		public string ParentItemName
		{
			get
			{
				return mParentItemName;
			}
			set
			{
				mParentItemName = value;
			}
		}

		public int value
		{
			get
			{
				return mValue;
			}
			set
			{
				mValue = value;
			}
		}

		public int sequence
		{
			get
			{
				return mSequence;
			}
			set
			{
				mSequence = value;
			}
		}
	}
}
