/*
 * Builds and parses simple SELECT statements whose WHERE clause is a chain of column = parameter
 * terms joined by AND. GetSql writes the columns, table and conditions from the parameter list,
 * each parameter's ColumnBinding on the left and its ParamName on the right. Parse uppercases the
 * input, then splits it into columns, table and conditions, filling a new command through
 * ParseColumns and ParseConditions. Parsed parameters carry DBNull.Value, since only names and
 * bindings come from the text.
 */
using System;
using System.Text;
using System.Data;

namespace SqlCommands
{

	public class SelectSqlCommand : BaseISSqlCommand
	{
		public SelectSqlCommand()
		{
		}
		
		public override IDbCommand FillCommand(IDbCommand command)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override string GetSql()
		{
			StringBuilder sb = GetSqlHeader();
			sb.Append(GetColumns());

			sb.Append(" FROM ");
			sb.Append(TableName);
			
			if (Parameters.Length > 0)
			{
				sb.Append(" WHERE ");
				for (int i = 0; i < Parameters.Length; i++)
				{
					sb.Append(ColumnPrefix);
					sb.Append(Parameters[i].ColumnBinding);
					sb.Append(ColumnPostfix);
					sb.Append(" = ");
					sb.Append(ParamPrefix);
					sb.Append(Parameters[i].ParamName);
					sb.Append(ParamPostfix);
					sb.Append(" AND ");
				}
				// Cuts the final five characters, the trailing " AND ".
				sb = sb.Remove(sb.Length - " AND ".Length, sb.Length - (sb.Length - " AND ".Length));
			}
			return sb.ToString();
		}

		protected override StringBuilder GetSqlHeader()
		{
			return new StringBuilder("select ");
		}

		public static SelectSqlCommand Parse(string sql)
		{
			SelectSqlCommand command = new SelectSqlCommand();
			// Uppercasing means parsed names are upper case, so a column DATE is still quoted by
			// AddColumn.
			string rest = sql.Trim().ToUpper();

			rest = rest.Remove(0, "SELECT".Length);
			rest = rest.Trim();

			int index = rest.IndexOf("FROM");
			// index-1 drops the character just before FROM, expected to be a space.
			string columns = rest.Substring(0, index-1);

			rest = rest.Substring(index + "FROM".Length);
			rest = rest.Trim();
			index = rest.IndexOf("UNION");
			if (index != -1)
			{
				// Anything from UNION onward is ignored.
				rest = rest.Substring(0, index-1).Trim();
			}
			index = rest.IndexOf("WHERE");
			if (index != -1)
			{
				command.TableName = rest.Substring(0, index-1).Trim();

				rest = rest.Substring(index + "WHERE".Length + 1).Trim();

				command.ParseConditions(rest);
			}
			else
			{
				command.TableName = rest.Trim();
			}

			command.ParseColumns(columns);

			return command;
		}

		private void ParseConditions(string conditions)
		{
			string columnName = "";
			// Each cut restarts the scan. For ID = :P1 AND NAME = :P2, the first = gives column
			// ID, the AND gives parameter P1 bound to ID, the next = gives NAME, and the final
			// call below adds P2.
			for (int i = 0; i < conditions.Length - 3; i++)
			{
				if (conditions.Substring(i, 3) == "AND")
				{
					conditions = ProcessParam(conditions, i, columnName);
					i = 0;
				}
				if (conditions.Substring(i, 1) == "=")
				{
					conditions = RemoveColumnName(conditions, i, ref columnName);
					i = 0;
				}
			}
			// Length+1 makes ProcessParam take the whole remaining text as the last parameter
			// name.
			ProcessParam(conditions, conditions.Length+1, columnName);
		}

		private void ParseColumns(string columns)
		{
			for (int i = 0; i < columns.Length; i++)
			{
				if (columns[i] == ',')
				{
					columns = ProcessColumn(columns, i);
					i = 0;
				}
			}
			// The final call takes all remaining text as the last column; its return value is not
			// needed.
			ProcessColumn(columns, columns.Length);
		}

		private string ProcessParam(string parameters, int index, string binding)
		{
			// index-1 drops the space before AND; the prefix and postfix are then stripped, so :P1
			// becomes P1.
			string param = parameters.Substring(0, index-1).Trim();
			
			if (ParamPrefix.Length != 0)
				param = param.Replace(ParamPrefix, "");

			if (ParamPostfix.Length != 0)
				param = param.Replace(ParamPostfix, "");
			
			AddParameter(param, DBNull.Value, binding);

			// Skips AND plus the following space; when nothing follows, the text is returned
			// unchanged.
			if (index + 4 < parameters.Length)
			{
				parameters = parameters.Substring(index + 4);
			}
			return parameters.Trim();
		}

		private string RemoveColumnName(string columns, int index, ref string columnName)
		{
			string column = columns.Substring(0, index-1).Trim();

			if (ColumnPrefix.Length != 0)
				column = column.Replace(ColumnPrefix, "");

			if (ColumnPostfix.Length != 0)
				column = column.Replace(ColumnPostfix, "");

			columnName = column;
			columns = columns.Substring(index + 1);

			return columns.Trim();
		}

		private string ProcessColumn(string columns, int index)
		{
			string column = columns.Substring(0, index).Trim();

			if (ColumnPrefix.Length != 0) 
			{
				column = column.Replace(ColumnPrefix, "");
			}

			if (ColumnPostfix.Length != 0)
				column = column.Replace(ColumnPostfix, "");
			
			AddColumn(column);

			if (index + 1 < columns.Length)
			{
				columns = columns.Substring(index + 1);
			}
			return columns.Trim();
		}
	}
}
