using System.Collections;
using System.Data.SqlClient;

namespace alba.core.tasks.SqlServer
{
	/// <summary>
	/// The where clause of SaveImageFieldToFile and UpdateColumn: each key column is compared with a
	/// parameter that holds its value.
	/// </summary>
	internal class KeyParameters
	{
		/// <summary>
		/// Returns "c1 = @key0 AND c2 = @key1" and adds the parameters to command. A value written as
		/// a quoted SQL literal, such as 'abc' or 'it''s', is passed as the text it quotes.
		/// </summary>
		public static string Where(Hashtable keys, SqlCommand command)
		{
			string where = "";
			foreach (DictionaryEntry de in keys)
			{
				string name = "@key" + command.Parameters.Count;
				string value = de.Value.ToString();
				if (value.Length > 1 && value.StartsWith("'") && value.EndsWith("'"))
				{
					value = value.Substring(1, value.Length - 2).Replace("''", "'");
				}
				command.Parameters.Add(new SqlParameter(name, value));
				where += (where == "" ? "" : " AND ") + de.Key.ToString() + " = " + name;
			}
			return where;
		}
	}
}
