/*
 * Holds the state shared by the SQL command builders: an ordered column list and a parallel,
 * index-aligned parameter list, plus prefix and postfix strings used when writing names. Callers
 * fill both lists through AddColumn/AddParameter or ProcessRecord, then a subclass turns them into
 * SQL text or an IDbCommand. Reset clears both lists and HasBlob so one instance can be reused.
 * MapValue and GuidToRawString turn GUIDs and dates into text before values reach the SQL.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;

namespace SqlCommands
{
	public abstract class BaseSqlCommand
	{
		/// <summary>
		/// Column names as stored, so names quoted by AddColumn keep their double quotes here.
		/// </summary>
		private ArrayList columns = new ArrayList();
		private SqlParametersCollection parameters = new SqlParametersCollection();
		public string ParamPrefix = ":";
		public string ParamPostfix = "";
		public string ColumnPrefix = "";
		public string ColumnPostfix = "";

		public string TableName;
		public bool HasBlob;
		
		protected string[] Columns
		{
			// Returns a new array on each read, so loops that remove columns see the shortened
			// list on their next access.
			get { return (string[])columns.ToArray( typeof(string) ); }
		}

		public SqlParameter[] Parameters
		{
			get { return parameters.ToArray(); }
		}

		#region Abstract methods
		public abstract IDbCommand FillCommand(IDbCommand command);
		public abstract string GetSql();
		protected abstract StringBuilder GetSqlHeader();
		#endregion
		
		/// <summary>
		/// Names equal to index, date or user, ignoring case, are stored wrapped in double quotes,
		/// for example Date becomes "Date".
		/// </summary>
		public virtual void AddColumn(string name)
		{
			if (name.ToLower() == "index" ||
				name.ToLower() == "date" ||
				name.ToLower() == "user")
			{
				name = "\"" + name + "\"";
			}
			columns.Add(name);
		}

		public virtual void ReplaceColumn(string oldName, string newName)
		{
			try
			{
				// A missing name gives -1, and RemoveAt(-1) throws; the catch rethrows it
				// unchanged. Only the first parameter bound to oldName is rebound.
				int index = columns.IndexOf(oldName);
				columns.RemoveAt(index);
				columns.Insert(index, newName);
				foreach (SqlParameter p in parameters)
				{
					if (p.ColumnBinding == oldName)
					{
						p.ColumnBinding = newName;
						break;
					}
				}
			}
			catch
			{
				throw;
			}
		}

		public virtual bool ContainsColumn(string name)
		{
			return columns.Contains(name) || columns.Contains("\"" + name + "\"");
		}

		public virtual void RemoveColumn(string name)
		{
			// Falls back to the double-quoted form so names quoted by AddColumn can be removed by
			// their bare name.
			if (!columns.Contains(name))
				name = "\"" + name + "\"";
			columns.Remove(name);
		}

		protected void AddParameter(string name, object val, string binding)		
		{
			AddParameter(new SqlParameter(name, binding, val));
		}

		public void AddParameter(SqlParameter param)
		{
			// Values whose text is over 2000 characters set HasBlob, which stays set until Reset;
			// a null Value throws on ToString.
			if (param.Value.ToString().Length > 2000)
			{
				HasBlob = true;
			}
			parameters.Add(param);
		}

		protected virtual void RemoveParameter(int index)
		{
			parameters.RemoveAt(index);
		}

		public virtual void Reset()
		{
			columns.Clear();
			parameters.Clear();
			HasBlob = false;
		}

		public void ProcessRecord(IDataRecord record)
		{
			for (int i = 0; i < record.FieldCount; i++)
			{
				AddColumn(record.GetName(i));
				// Each field's name serves as column, parameter name and binding, keeping column i
				// and parameter i paired.
				AddParameter(new SqlParameter(record.GetName(i), record.GetName(i), record[i]));
			}
		}


		protected object MapValue(object value)
		{
			if(value is Guid)
			{
				return GuidToRawString(value);
			}
			if(value is DateTime)
			{
				DateTime date = Convert.ToDateTime(value);
				// Writes day/month/year hour:minute:second with no zero padding, so minute 7
				// prints as 7, not 07.
				value = date.Day + "/" + date.Month + "/" + date.Year 
					+ " " + date.Hour + ":" + date.Minute + ":" + date.Second;
			}

			return value;	
		}
		
		private string GuidToRawString(object guid)
		{
			if (guid == null)
				throw new ArgumentNullException("guid", "GUID object cannot be NULL");

			if(!(guid is string) && !(guid is Guid))
				throw new FormatException("GUID cannot be of type " + guid.ToString());

			Guid id = Guid.Empty;
			if(guid is string)
				id = new Guid((string)guid);
			if(guid is Guid)
				id = (Guid)guid;
			
			if (id == Guid.Empty)
				return "00000000000000000000000000000000";

			// Each of the 16 bytes from ToByteArray becomes two hex digits, giving 32 upper-case
			// characters in that byte order rather than Guid.ToString grouping.
			byte[] data = id.ToByteArray();
			StringBuilder retstr = new StringBuilder();
			foreach (byte item in data)
			{
				string hex = String.Format("{0:x}", item);
				retstr.Append(hex.Length == 2 ? hex : "0" + hex);
			}
			return retstr.ToString().ToUpper();
		}
		
	}
}
