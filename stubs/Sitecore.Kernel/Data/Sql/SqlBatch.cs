// Stand-in for the CMS host's Sitecore.Data.Sql.SqlBatch: SQL statements run together, with their named parameters.
using System.Collections.Generic;

namespace Sitecore.Data.Sql
{
  public class SqlBatch
  {
    public SqlBatch(bool flag)
    {
    }

    public List<string> Statements { get; } = new List<string>();

    // Parameter values by their SQL name ("@name").
    public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

    public void AddParameter(string name, object value)
    {
      AddParameter(name, value, true);
    }

    // Adds a parameter and gives its SQL name. With reuse, a parameter of that name already added is taken
    // as it is; otherwise a name already taken gets a number.
    public string AddParameter(string name, object value, bool reuse)
    {
      string sqlName = "@" + name;
      if (reuse && Parameters.ContainsKey(sqlName))
      {
        return sqlName;
      }
      for (int i = 1; Parameters.ContainsKey(sqlName); i++)
      {
        sqlName = "@" + name + i;
      }
      Parameters[sqlName] = value;
      return sqlName;
    }

    public void AddSql(string sql)
    {
      Statements.Add(sql);
    }
  }
}
