/*
 * For callers that send SQL text only.
 */
using System;
namespace Sitecore.Data.DataProviders.MySql.Procedures {
    public class TextProcedureAdapter : ProcedureAdapter {
        protected override string GetProcedureText(string procedure, string[] parameterNames) {
            throw new NotSupportedException("SQL text only: " + procedure);
        }
    }
}
