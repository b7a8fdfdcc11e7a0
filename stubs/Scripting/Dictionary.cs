// Stand-in for Scripting.Dictionary of the Windows Script Runtime (scrrun.dll), which the shell
// extension hands to the program to fill. A key-to-item map that keeps insertion order, as the
// menu built from it depends on that order, and refuses a duplicate key as the original does.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Scripting
{
    [ComImport, Guid("42C642C1-97E1-11CF-978F-00A02463E06F"), CoClass(typeof(DictionaryClass))]
    public interface Dictionary
    {
        void Add(ref object Key, ref object Item);
        int Count { get; }
        bool Exists(ref object Key);
        object this[object Key] { get; }
        object[] Keys();
        object[] Items();
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class DictionaryClass : Dictionary
    {
        private readonly List<object> keys = new List<object>();
        private readonly List<object> items = new List<object>();

        public void Add(ref object Key, ref object Item)
        {
            if (keys.Contains(Key))
            {
                throw new ArgumentException("This key is already associated with an element of this collection");
            }
            keys.Add(Key);
            items.Add(Item);
        }

        public int Count
        {
            get { return keys.Count; }
        }

        public bool Exists(ref object Key)
        {
            return keys.Contains(Key);
        }

        public object this[object Key]
        {
            get
            {
                int index = keys.IndexOf(Key);
                return index == -1 ? null : items[index];
            }
        }

        public object[] Keys()
        {
            return keys.ToArray();
        }

        public object[] Items()
        {
            return items.ToArray();
        }
    }
}
