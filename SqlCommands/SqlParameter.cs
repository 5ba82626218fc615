/*
 * Holds one parameter's name, the column it binds to, and its value.
 */
namespace SqlCommands
{
	public class SqlParameter
	{
		public string ParamName;
		public string ColumnBinding;
		public object Value;

		public SqlParameter(string paramName, string columnBinding, object value)
		{
			ParamName = paramName;
			ColumnBinding = columnBinding;
			Value = value;
		}
	}
}
