/*
 * Turns a Guid into 32 uppercase hex digits taken from Guid.ToByteArray in array order, and passes
 * any other value through. A static table of the 256 two-digit strings is built once and indexed
 * by each byte.
 */
namespace Sitecore.DALSALIA.Data.Provider.Adapter.Oracle
{
    #region

    using System;
    using System.Globalization;
    using System.Text;

    #endregion

    public class GuidToStringValueAdapter : IAdapter
    {
        #region Static Fields

        private static readonly string[] byteStrings = GetByteStrings();

        #endregion

        #region Static Methods

        private static string[] GetByteStrings()
        {
            var byteStrings = new string[256];

            IFormatProvider provider = CultureInfo.InvariantCulture;
            // The loop stops when the byte counter wraps from 255 to 0, whose slot is already
            // filled, so all 256 entries are set.
            for (var i = (byte)0; byteStrings[i] == null; i++)
            {
                byteStrings[i] = i.ToString("X2", provider);
            }

            return byteStrings;
        }

        #endregion

        #region Public Methods

        public Field Adapt(Field field, string tableName)
        {
            if (field.Value is Guid)
            {
                // ToByteArray stores the first three groups little-endian, so a Guid whose text
                // starts with 00112233 produces a string that starts with "33221100".
                byte[] bytes = ((Guid)field.Value).ToByteArray();

                var builder = new StringBuilder(32);
                foreach (byte t in bytes)
                {
                    builder.Append(byteStrings[t]);
                }

                return new Field(field.Column.Name, typeof(string), builder.ToString());
            }
            else
            {
                return field;
            }
        }

        #endregion
    }
}
