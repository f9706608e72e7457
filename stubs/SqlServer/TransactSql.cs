// Part of the SQL Server stand-in: rewrites the Transact-SQL that the project sends into SQLite.
using System.Text.RegularExpressions;

namespace ZenleZa.GT.Stubs.SqlServer;

public static class TransactSql
{
	const RegexOptions I = RegexOptions.IgnoreCase;

	/// <summary>
	/// String literals are set aside first, so that only code is rewritten: '+' beside a literal
	/// becomes '||', "dbo." goes, [db]..table names an attached database (main for the current
	/// one), convert(sysname, x) is x, GETDATE() the local time, databasepropertyex(.., 'status')
	/// 'ONLINE', "if exists(q) select ..." a select filtered by exists(q), and "top N" a limit.
	/// </summary>
	public static string Rewrite(string sql, string currentDb)
	{
		var literals = new List<string>();
		string s = Regex.Replace(sql, "'(?:[^']|'')*'", m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0002"; });
		s = Regex.Replace(s, @"\+(?=\s*\u0001)|(?<=\u0002\s*)\+", "||");
		s = Regex.Replace(s, @"\bdbo\.", "", I);
		s = Regex.Replace(s, @"\bconvert\s*\(\s*sysname\s*,\s*([^()]+?)\s*\)", "$1", I);
		s = Regex.Replace(s, @"\bgetdate\s*\(\s*\)", "datetime('now', 'localtime')", I);
		s = Regex.Replace(s, @"\bdatabasepropertyex\s*\(\s*\w+\s*,\s*\u0001\d+\u0002\s*\)", "'ONLINE'", I);
		s = Regex.Replace(s, @"(?:\[((?:[^\]]|\]\])+)\]|(\w+))\.\.", m =>
		{
			string db = m.Groups[1].Success ? m.Groups[1].Value.Replace("]]", "]") : m.Groups[2].Value;
			return db.Equals(currentDb, StringComparison.OrdinalIgnoreCase) ? "main." : "\"" + db.Replace("\"", "\"\"") + "\".";
		});
		Match ifExists = Regex.Match(s, @"^\s*if\s+exists\s*\(", I);
		if (ifExists.Success)
		{
			int end = Closing(s, ifExists.Length);
			s = "select * from (" + s.Substring(end + 1) + ") where exists (" + s.Substring(ifExists.Length, end - ifExists.Length) + ")";
		}
		for (Match top; (top = Regex.Match(s, @"\bselect\s+(distinct\s+)?(top\s+(\d+)\s+)", I)).Success;)
		{
			s = s.Remove(top.Groups[2].Index, top.Groups[2].Length);
			int end = Closing(s, top.Groups[2].Index);
			s = s.Insert(end, " limit " + top.Groups[3].Value + " ");
		}
		return Regex.Replace(s, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
	}

	/// <summary>The position of the parenthesis that closes the one open before start, or the end.</summary>
	static int Closing(string s, int start)
	{
		for (int i = start, depth = 0; i < s.Length; i++)
		{
			if (s[i] == '(')
				depth++;
			else if (s[i] == ')' && depth-- == 0)
				return i;
		}
		return s.Length;
	}
}
