/*
 * Reads back the hex text written by the Oracle Guid-to-string adapter. It parses the text as a
 * Guid, takes that Guid's ToByteArray bytes and parses their hex again. This second pass undoes
 * the byte reordering and returns the original Guid. An empty string yields Guid.Empty.
 */
namespace Sitecore.DALSALIA.Data.Provider.Adapter.Oracle
{
    using System;
    using System.Text;

    public class StringToGuidValueAdapter : Sitecore.DALSALIA.Data.Provider.Adapter.MySQL.StringToGuidValueAdapter
    {
        #region Public Methods

        public override Field Convert(Field field)
        {
            return new Field(field.Column.Name, typeof(Guid), RawStringToGuid(field.Value.ToString()));
        }

        private static Guid RawStringToGuid(string raw)
        {
            if (raw.Length == 0)
            {
                return Guid.Empty;
            }

            var guid = new Guid(raw);
            byte[] bytes = guid.ToByteArray();

            var builder = new StringBuilder();
            foreach (byte t in bytes)
            {
                builder.Append(string.Format("{0:x2}", t));
            }

            return new Guid(builder.ToString());
        }

        #endregion
    }
}
