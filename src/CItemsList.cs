/*
 * Thin wrapper over an untyped ArrayList that exposes the count, appending, lookup, removal by
 * index and read-only indexing; subclasses reach the list directly through the protected items
 * field.
 */
using System;
using System.Collections;

namespace DradaRel
{
    public class CItemsList
    {
        protected ArrayList items = new ArrayList();

        public CItemsList()
        {
        }


        public int Count
        {
            get { return items.Count; }
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        /// <summary>
        /// Returns the index the new item received.
        /// </summary>
        public int AddItem(object obj)
        {
            return items.Add(obj);
        }

        public int IndexOf(object obj)
        {
            return items.IndexOf(obj);
        }

        public object this[int index]
        {
            get
            {
                return items[index];
            }
        }
    }
}
