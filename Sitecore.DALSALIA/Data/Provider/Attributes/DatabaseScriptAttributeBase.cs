using System;

namespace Sitecore.DALSALIA.Data.Provider.Attributes {
    public abstract class DatabaseScriptAttributeBase : Attribute, IDatabaseScript {
        protected DatabaseScriptAttributeBase(string script, params string[] tags) {
            this.Script = script;
            this.Tags = tags;
        }

        #region IScript Members
        
        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        /// <value>The flags.</value>
        public ScriptFlags Flags { get; set; }

        /// <summary>
        /// Gets the script.
        /// </summary>
        /// <value>The script.</value>
        public string Script {
            get;
            private set;
        }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <value>The tags.</value>
        public string[] Tags {
            get;
            private set;
        }

        #endregion IScript Members

        public virtual bool Applies(IDbProvider provider) {
            return true;
        }
    }
}
