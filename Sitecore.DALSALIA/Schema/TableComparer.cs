/*
 * Compares Table objects by name, ignoring case. The hash mixes the comparer's type with the
 * lower-cased name, so names that are equal under Equals always hash alike.
 */
using System;
using System.Collections.Generic;
using Sitecore.DALSALIA.Data;

namespace Sitecore.DALSALIA.Schema
{
    public class TableComparer<T> : IEqualityComparer<T> where T : Table
    {
        public bool Equals(T x, T y)
        {
           
            return x.Name.ToLower() == y.Name.ToLower();
        }

        public int GetHashCode(T obj)
        {
            return this.GetType().GetHashCode()
              ^ obj.Name.ToLower().GetHashCode();
        }
    }
}
