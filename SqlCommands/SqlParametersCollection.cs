/*
 * Wraps an ArrayList so only SqlParameter objects are added, and casts them back on read.
 * GetEnumerator lets foreach walk the list, as ReplaceColumn does. Indexes follow ArrayList rules,
 * so an index outside the list throws.
 */
using System;
using System.Collections;
namespace SqlCommands
{
	public class SqlParametersCollection
	{
		private ArrayList list = new ArrayList();
		
		public SqlParameter this[int index]
		{
			get{return (SqlParameter)list[index];}
			set{list[index] = value;}
		}

		public int Add(SqlParameter value)
		{
			return list.Add(value);
		}

		public void Clear()
		{
			list.Clear();
		}

		public bool Contains(SqlParameter value)
		{
			return list.Contains(value);
		}

		public int IndexOf(SqlParameter value)
		{
			return list.IndexOf(value);
		}

		public void Insert(int index, SqlParameter value)
		{
			list.Insert(index, value);
		}

		public void Remove(SqlParameter value)
		{
			list.Remove(value);
		}

		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}

        public int Count
        {
            get { return list.Count; }
        }

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public SqlParameter[] ToArray()
		{
			// ArrayList.ToArray returns a new array each call, but its elements are the same
			// parameter objects held in the list.
			return (SqlParameter[])list.ToArray(typeof(SqlParameter));
		}
		
	}
}
