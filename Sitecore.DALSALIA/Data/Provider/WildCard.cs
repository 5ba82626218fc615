/*
 * Formats identifiers and parameter placeholders for SQL text by wrapping them in dialect-specific
 * prefix and postfix characters. FormatGroup applies a callback to each name and joins the results
 * with commas. The FormatNames and FormatParameters overloads feed it column names or strings
 * together with FormatName or FormatParameter. OracleAnalyticsWildCard uses double quotes around
 * upper-cased names and a colon before parameters.
 */
namespace Sitecore.DALSALIA.Data.Provider
{
    #region

    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    #endregion

    public class WildCard
    {
        #region Constructors and Destructors

        public WildCard(char namePrefix, char namePostfix, char parameterPrefix, char parameterPostfix, char quote)
        {
            this.NamePrefix = namePrefix;
            this.NamePostfix = namePostfix;
            this.ParameterPrefix = parameterPrefix;
            this.ParameterPostfix = parameterPostfix;
            this.Quote = quote;
            this.CodeParameter = false;
        }

        #endregion

        #region Public Properties

        public bool CodeParameter { get; internal set; }

        public char NamePostfix { get; set; }

        public char NamePrefix { get; set; }

        public char ParameterPostfix { get; set; }

        public char ParameterPrefix { get; set; }

        public char Quote { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The trailing comma is cut off: names a and b with bracket wrappers give "[a],[b]", and
        /// an empty sequence gives an empty string.
        /// </summary>
        public string FormatGroup(IEnumerable<string> names, Format callback)
        {
            var sb = new StringBuilder();
            foreach (var name in names)
            {
                sb.AppendFormat("{0},", callback(name));
            }

            return sb.Length > 0 ? sb.ToString(0, sb.Length - 1) : string.Empty;
        }

        public virtual string FormatName(string name)
        {
            return string.Format("{0}{1}{2}", this.NamePrefix, name, this.NamePostfix);
        }

        public string FormatNames(IEnumerable<Column> columns)
        {
            var names = columns.Select(column => column.Name);
            return this.FormatGroup(names, this.FormatName);
        }

        public string FormatNames(IEnumerable<string> names)
        {
            return this.FormatGroup(names, this.FormatName);
        }

        /// <summary>
        /// With CodeParameter set, the name is replaced by "i" plus its hash code with any minus
        /// sign stripped. Hashes of -12345 and 12345 therefore both give "i12345", so different
        /// names can produce the same placeholder.
        /// </summary>
        public string FormatParameter(string parameter)
        {
            if (this.CodeParameter)
            {
                const string ParameterFormat = "{0}i{1}{2}";
                return
                    StringExtension.FormatWith(
                        ParameterFormat,
                        this.ParameterPrefix,
                        parameter.GetHashCode().ToString().Trim('-'),
                        this.ParameterPostfix).Trim();
            }
            else
            {
                // The final Trim removes a blank postfix, so the Oracle postfix ' ' turns "name"
                // into ":name" rather than ":name ".
                const string ParameterFormat = "{0}{1}{2}";
                return StringExtension.FormatWith(
                    ParameterFormat, this.ParameterPrefix, parameter, this.ParameterPostfix).Trim();
            }
        }

        public string FormatParameters(IEnumerable<Column> columns)
        {
            var names = columns.Select(column => column.Name);
            return this.FormatGroup(names, this.FormatParameter);
        }

        public string FormatParameters(IEnumerable<string> names)
        {
            return this.FormatGroup(names, this.FormatParameter);
        }

        #endregion

        public delegate string Format(string name);
    }

    internal class OracleAnalyticsWildCard : WildCard
    {
        #region Constructors and Destructors

        /// <summary>
        /// Oracle settings: double quotes around names, a colon before parameters, a space postfix
        /// that FormatParameter trims away, and a single quote as the quote character.
        /// </summary>
        public OracleAnalyticsWildCard()
            : base('"', '"', ':', ' ', '\'')
        {
        }

        #endregion

        #region Public Methods

        public override string FormatName(string name)
        {
            // Quoted names are case-sensitive in Oracle, so upper-casing lets "Items" become
            // "ITEMS" in quotes and match a table created without quotes.
            return base.FormatName(name.ToUpperInvariant());
        }

        #endregion
    }
}
