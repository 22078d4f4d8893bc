// Stand-in for UnityScript.Lang, UnityScript's runtime library, which no registry serves: only the
// members of its growable Array that sc_gridgen and sc_griddetect call.
using System.Collections.Generic;

namespace UnityScript.Lang
{
    public class Array
    {
        readonly List<object> items;

        public Array(params object[] items)
        {
            this.items = new List<object>(items);
        }

        public int length { get { return items.Count; } }

        public object this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public void Push(object value)
        {
            items.Add(value);
        }
    }
}
