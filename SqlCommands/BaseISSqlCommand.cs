/*
 * Builds the comma-separated column list for insert and select text, wrapping each name in
 * ColumnPrefix and ColumnPostfix and dropping the trailing comma.
 */
using System;
using System.Text;

namespace SqlCommands
{
	public abstract class BaseISSqlCommand : BaseSqlCommand
	{
		protected StringBuilder GetColumns()
		{
			StringBuilder sb = new StringBuilder("");
			for (int i = 0; i < Columns.Length; i++)
			{
				sb.Append(ColumnPrefix);
				sb.Append(Columns[i]);
				sb.Append(ColumnPostfix);
				sb.Append(",");
			}

			if (sb.ToString().EndsWith(","))
			{
				sb.Remove(sb.ToString().LastIndexOf(","), 1);
			}
			
			return sb;
		}

	}
}
