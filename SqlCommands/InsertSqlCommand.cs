/*
 * Turns the paired columns and parameters into an Oracle INSERT, either as a parameterized command
 * or as literal SQL text. Both paths walk the parameters by index, assuming parameter i belongs to
 * column i, and drop any pair whose mapped value has empty text. Dropping edits the shared lists,
 * so after either call the instance holds fewer columns and parameters.
 */
using System;
using System.Data;
using System.Text;
using Oracle.DataAccess.Client;

namespace SqlCommands
{
    public class InsertSqlCommand : BaseISSqlCommand
    {
        public InsertSqlCommand()
        {
        }

        public override IDbCommand FillCommand(IDbCommand command)
        {
            StringBuilder param = new StringBuilder("");
            for (int i = 0; i < Parameters.Length; i++)
            {
                SqlParameter p = Parameters[i];
                object val = MapValue(p.Value);
                // DBNull.Value has empty text, so null database values are dropped along with
                // their column; i is stepped back because the next pair shifts into slot i.
                if (val.ToString() == "")
                {
                    RemoveColumn(Columns[i]);
                    RemoveParameter(i);
                    i--;
                    continue;
                }

                // The placeholder is "a" plus the column without quotes, so column "date" becomes
                // :adate, matching the OracleParameter name below.
                param.Append(":a" + Columns[i].Trim('"'));
                param.Append(",");

                OracleParameter oracleParameter = new OracleParameter("a" + Columns[i].Trim('"'), val);

                // Long text is typed NClob, matching the 2000-character rule that sets HasBlob.
                if ((val.ToString()).Length > 2000)
                {
                    oracleParameter.OracleDbType = OracleDbType.NClob;
                }

                command.Parameters.Add(oracleParameter);
            }

            if (param.ToString().EndsWith(","))
            {
                param.Remove(param.ToString().LastIndexOf(","), 1);
            }

            command.CommandText = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", 
                TableName, GetColumns(), param);

            return command;
        }

        protected override StringBuilder GetSqlHeader()
        {
            StringBuilder sb = new StringBuilder("");
            sb.Append("INSERT INTO ");
            sb.Append(TableName);
            sb.Append(" (");
            return sb;
        }
        
        public override string GetSql()
        {
            StringBuilder valSb = new StringBuilder("");

            if (Columns.Length != Parameters.Length)
            {
                throw new Exception("InsertSqlCommnad: 'Columns.Length != Parameters.Length'");
            }

            for (int i = 0; i < Parameters.Length; i++)
            {
                SqlParameter p = Parameters[i];
                object val = p.Value;

                // Int32 and long values go in unquoted; every other value is mapped and written as
                // a quoted literal.
                if ((val is Int32) || (val is long))
                {
                    valSb.Append(val);
                }
                else
                {
                    val = MapValue(val);
                    string str = val.ToString();
                    if (str == "")
                    {
                        RemoveColumn(Columns[i]);
                        RemoveParameter(i);
                        i--;
                        continue;
                    }
                    // Single quotes are doubled, so O'Neil is written as 'O''Neil'.
                    str = str.Replace("'", "''");
                    valSb.Append("'" + str + "'");
                }

                valSb.Append(',');
            }

            if (valSb.ToString().EndsWith(","))
            {
                valSb.Remove(valSb.ToString().LastIndexOf(","), 1);
            }

            // Result looks like INSERT INTO T (A,B) VALUES(1,'x'), using the column list left
            // after dropped pairs.
            StringBuilder sb = GetSqlHeader();
            sb.Append(GetColumns());
            sb.Append(") VALUES(");
            sb.Append(valSb);
            sb.Append(")");
            return sb.ToString();
        }
    }
}
