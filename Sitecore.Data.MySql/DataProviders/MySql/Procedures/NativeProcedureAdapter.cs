/*
 * For MySQL 5 and later: a procedure runs as the stored procedure of that name (sql/procedures.sql).
 */
namespace Sitecore.Data.DataProviders.MySql.Procedures {
    public class NativeProcedureAdapter : ProcedureAdapter {
        protected override string GetProcedureText(string procedure, string[] parameterNames) {
            return "CALL " + procedure + "(" + string.Join(", ", parameterNames) + ")";
        }
    }
}
