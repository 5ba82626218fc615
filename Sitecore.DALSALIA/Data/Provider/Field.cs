/*
 * Pairs a Column with a value that cannot change after construction; the name/type overload builds
 * the Column using the type's full name from ToString.
 */
namespace Sitecore.DALSALIA.Data.Provider {
    using System;

    public class Field {
        public Field(Column column, object value) {
            this.Column = column;
            this.Value = value;
        }

        public Field(string name, Type type, object value) : this(new Column(name, type.ToString()), value) {}

        public Column Column { get; private set; }

        public object Value { get; private set; }
    }
}
