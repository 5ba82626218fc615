/*
 * Treats two Oracle user sessions as equal when their Serial, SID and User all match. The hash
 * XORs the same three values with a per-comparer constant, so equal sessions always hash alike.
 */
using System.Collections.Generic;

namespace Sitecore.DALSALIA.Data.Oracle {
    class OracleUserSessionComparer : IEqualityComparer<OracleUserSession> {
        #region IEqualityComparer<OracleUserSession> Members

        public bool Equals(OracleUserSession x, OracleUserSession y) {
            return x.Serial == y.Serial && x.SID == y.SID && x.User == y.User;
        }

        public int GetHashCode(OracleUserSession obj) {
            return this.GetType().GetHashCode() ^ obj.SID.GetHashCode() ^ obj.Serial.GetHashCode() ^ obj.User.GetHashCode();
        }

        #endregion IEqualityComparer<OracleUserSession> Members
    }
}
