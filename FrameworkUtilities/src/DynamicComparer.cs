/*
 * Sorts objects of T by a list of public instance fields or properties that is parsed once. The
 * constructor resolves each named member by reflection and records its direction in a parallel
 * list, so index i of mMembers and mDescending belong together. Compare walks the members in that
 * order and returns the first non-zero result.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Framework.Utilities
{
	/// <summary>
	/// Compares objects on the fields or properties that orderBy lists, comma-separated, each
	/// optionally followed by asc or desc: "value desc, key".
	/// </summary>
	public class DynamicComparer<T>
	{
		private readonly List<MemberInfo> mMembers = new List<MemberInfo>();
		private readonly List<bool> mDescending = new List<bool>();

		public DynamicComparer(string orderBy)
		{
			foreach(string part in orderBy.Split(','))
			{
				// Parts left empty by ",," or a trailing comma are skipped, and an empty orderBy
				// gives no members, so Compare then returns 0 for every pair.
				string[] words = part.Trim().Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				if(words.Length == 0)
					continue;
				MemberInfo[] found = typeof(T).GetMember(words[0], MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if(found.Length == 0)
					throw new ArgumentException(typeof(T).Name + " has no member " + words[0] + " to order by");
				mMembers.Add(found[0]);
				// Only a second word of "desc", in any case, sorts descending; "asc", any other
				// word and any further words all leave it ascending.
				mDescending.Add(words.Length > 1 && words[1].ToLower() == "desc");
			}
		}

		public int Compare(T x, T y)
		{
			for(int i = 0; i < mMembers.Count; i++)
			{
				// Values are read by reflection on every call and compared through their
				// IComparable; null sorts first. For "value desc", x.value 3 and y.value 5 give
				// -1, which is negated to 1, so x comes after y.
				int result = Comparer<object>.Default.Compare(GetValue(mMembers[i], x), GetValue(mMembers[i], y));
				if(result != 0)
					return mDescending[i] ? -result : result;
			}
			return 0;
		}

		private static object GetValue(MemberInfo member, T item)
		{
			FieldInfo field = member as FieldInfo;
			return field != null ? field.GetValue(item) : ((PropertyInfo)member).GetValue(item, null);
		}
	}
}
