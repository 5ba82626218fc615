/*
 * Renames columns through a lookup table and leaves the type and value untouched; names not in the
 * table pass through. The two subclasses only fill the table: In shortens the long
 * password-attempt names, Out restores them. Example: FailedPasswordAttemptCount becomes
 * FailedPwdTryCount on the way in.
 */
using System;
using System.Collections.Generic;

namespace Sitecore.DALSALIA.Data.Provider.Adapter.Oracle {
    public class ColumnNameAdapterBase: IAdapter {
        #region Fields

        /// <summary>
        /// Static on the base class, so every subclass's static constructor adds to this one shared
        /// map, and every instance looks names up in it. Lookup is case-sensitive.
        /// </summary>
        protected static IDictionary<string, string> columnMapping = new Dictionary<string, string>();

        #endregion Fields

        #region IAdapter Members

        public Field Adapt(Field field, string tableName) {
            if (columnMapping.ContainsKey(field.Column.Name)) {
                // Builds a new Column so the original field and column are not changed.
                return new Field(new Column(columnMapping[field.Column.Name], field.Column.Type), field.Value);
            }
            return field;
        }

        #endregion IAdapter Members
    }

    public class InColumnNameAdapter : ColumnNameAdapterBase {

        #region Predefined

        /// <summary>
        /// Runs once, when this type is first used; Add throws if a key is already present.
        /// </summary>
        static InColumnNameAdapter() {
            columnMapping.Add("FailedPasswordAttemptCount", "FailedPwdTryCount");
            columnMapping.Add("FailedPasswordAttemptWindowStart", "FailedPwdTryWindowStart");
            columnMapping.Add("FailedPasswordAnswerAttemptCount", "FailedPwdAnswerTryCount");
            columnMapping.Add("FailedPasswordAnswerAttemptWindowStart", "FailedPwdAnswerTryWindowStart");
        }

        #endregion Predefined
    }

    public class OutColumnNameAdapter : ColumnNameAdapterBase {
        static OutColumnNameAdapter() {
            columnMapping.Add("FailedPwdTryCount", "FailedPasswordAttemptCount");
            columnMapping.Add("FailedPwdTryWindowStart", "FailedPasswordAttemptWindowStart");
            columnMapping.Add("FailedPwdAnswerTryCount", "FailedPasswordAnswerAttemptCount");
            columnMapping.Add("FailedPwdAnswerTryWindowStart", "FailedPasswordAnswerAttemptWindowStart");
        }

    }
}
