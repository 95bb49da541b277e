/*
 * Builds SQL join clauses that differ only in their join keyword. The abstract
 * SQLFromRecursiveJoin assembles the text from the table and ON conditions held by its SQLFromJoin
 * base. The inner, left and right subclasses each override GetSQLString to call that helper with
 * their own keyword.
 */
using System.Linq;
using System.Text;

namespace DatabaseLib
{
	public abstract class SQLFromRecursiveJoin : SQLFromJoin
	{
		public SQLFromRecursiveJoin(string table, params SQLONField[] conditions) : base(table, conditions)
		{
		}

		#region ISQLString impl

		/// <summary>
		/// Yields " &lt;position&gt; JOIN &lt;table&gt; ON c0 AND c1 ..."; for example "LEFT",
		/// table t and two conditions give " LEFT JOIN t ON c0 AND c1". The leading space lets the
		/// clause follow earlier text directly. The loop writes every condition except the last,
		/// each followed by " AND ", and the guard then adds the last one, so no trailing AND
		/// appears. With zero conditions the result ends at " ON ".
		/// </summary>
		protected string GetSQLRecursiveJoinString (string position)
		{
			// 100 is only the starting capacity; the builder grows for longer clauses.
			StringBuilder sql = new StringBuilder(100);
			sql.Append(" ");
			sql.Append(position);
			sql.Append(" JOIN ");
			sql.Append(m_table);
			sql.Append(" ON ");
			for (int i = 0; i< m_conditions.Length - 1; i++)
			{
				sql.Append(m_conditions[i].GetSQLString());
				sql.Append(" AND ");
			}
			if (m_conditions.Length > 0)
				sql.Append(m_conditions[m_conditions.Length - 1].GetSQLString());
			return sql.ToString();
		}

		#endregion
	}

	#region Concrete SQLFrom impl

	public class SQLFromRecursiveInnerJoin : SQLFromRecursiveJoin
	{
		// Creates an inner join statement: INNER JOIN `table` ON `conditions[0]` AND `conditions[1]`...
		public SQLFromRecursiveInnerJoin(string table, params SQLONField[] conditions) : base(table, conditions)
		{
		}

		#region ISQLString impl

		public override string GetSQLString ()
		{
			return GetSQLRecursiveJoinString("INNER");

		}
		#endregion
	}
	public class SQLFromRecursiveLeftJoin : SQLFromRecursiveJoin
	{
		// Creates a left join statement: LEFT JOIN `table` ON `conditions[0]` AND `conditions[1]`...
		public SQLFromRecursiveLeftJoin(string table, params SQLONField[] conditions) : base(table, conditions)
		{
		}

		#region ISQLString impl

		public override string GetSQLString ()
		{
			return GetSQLRecursiveJoinString("LEFT");
		}
		#endregion
	}

	public class SQLFromRecursiveRightJoin : SQLFromRecursiveJoin
	{
		// Creates a right join statement: RIGHT JOIN `table` ON `conditions[0]` AND `conditions[1]`...
		public SQLFromRecursiveRightJoin(string table, params SQLONField[] conditions) : base(table, conditions)
		{
		}

		#region ISQLString impl

		public override string GetSQLString ()
		{
			return GetSQLRecursiveJoinString("RIGHT");
		}
		#endregion
	}

	#endregion
}
