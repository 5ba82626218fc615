/*
 * Replaces the prime character '′' with an apostrophe in string values.
 */
using System;
using System.Linq;

namespace Sitecore.DALSALIA.Data.Provider.Adapter.MySQL {
    public class IllegalCharValueAdapter : BaseAdapter {
        private readonly int hashString = typeof(string).ToString().GetHashCode();

        /// <summary>
        /// Cast is safe only after IsCanBeProcessed has confirmed a string value; the column is
        /// kept.
        /// </summary>
        public override Field Convert(Field field) {
            return new Field(field.Column, ((string)field.Value).Replace('′', '\''));
        }

        public override bool IsCanBeProcessed(Field field, string tableName) {
            // Matches only columns typed "System.String" whose value is non-empty and contains
            // '′'.
            if (field.Column.Type.GetHashCode() == hashString) {
                string value = (field.Value as string);
                if (!String.IsNullOrEmpty(value) && value.Contains<char>('′')) {
                    return true;
                }
            }
            return false;
        }
    }
}
