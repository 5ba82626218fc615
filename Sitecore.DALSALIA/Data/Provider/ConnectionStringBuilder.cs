/*
 * Parses a semicolon-separated key=value connection string into a case-insensitive map, lets three
 * entries be read or changed, and joins the map back into a string.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

namespace Sitecore.DALSALIA.Data.Provider {
    public class ConnectionStringBuilder {
        private Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public ConnectionStringBuilder(string connectionString) {
            // Empty segments are dropped; a repeated key keeps its last value.
            foreach (string entry in connectionString.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)) {
                // Splits only at the first '=', so "Password=x=y" stores x=y; a segment with no
                // '=' gets an empty value.
                var pair = entry.Split("=".ToCharArray(), 2);
                this.entries[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            }
        }

        public string UserID {
            // Throws KeyNotFoundException when the string had no user id entry.
            get { return this.entries["user id"]; }
            set { this.entries["user id"] = value; }
        }
            
        public bool Pooling {
            get { 
                // Pooling counts as on when absent; Boolean.Parse throws on anything but true or
                // false.
                return !this.entries.ContainsKey("pooling") || Boolean.Parse(this.entries["pooling"]);
            }
            set {
                this.entries["pooling"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public string Password {
            get { return this.entries["password"]; }
            set { this.entries["password"] = value; }
        }

        public override string ToString() {
            // Writes entries back unquoted, separated by ';' with none in front of the first.
            return entries.Aggregate<KeyValuePair<string, string>, StringBuilder>(new StringBuilder(), (r, p) =>
                r.Append(r.Length > 0 ? ";" : string.Empty).Append(p.Key).Append("=").Append(p.Value)).ToString();
        }
    }
}
