using System;
namespace Sitecore.DALSALIA.Data
{
    public class Column
    {
        public Column(string name, string type)
        {
            this.Name = name;
            this.Type = type;
        }

        
        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        /// <value>The type of the field.</value>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the full name of the column.
        /// </summary>
        /// <value>The full name of the column.</value>
        public string FullName { get; private set; }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string Name { get; private set; }
    }
}
