/*
 * Holds MAVLink parameters in a list that can also be looked up by name. A shared lock object
 * guards the name-based reads and writes, Clear and AddRange. Lookups are linear scans that stop
 * at the first entry with an equal Name. Add goes through the name setter, so adding a name that
 * already exists replaces that entry in place, while AddRange appends the collection as given.
 */
using System.Collections.Generic;

namespace torsaFen.IxvaRex
{
    public class MAVLinkParamList : List<MAVLinkParam>
    {
        object locker = new object();

        public int TotalReported { get; set; }

        /// <summary>
        /// A read returns the first entry whose Name matches with == and null when none does. A
        /// write overwrites that entry at its position or appends a new one.
        /// </summary>
        public MAVLinkParam this[string name]
        {
            get
            {
                lock (locker)
                {
                    foreach (var item in this)
                    {
                        if (item.Name == name)
                        {
                            return item;
                        }
                    }
                }
                return null;
            }
            set
            {
                // index advances in step with the foreach, so this[index] binds to the inherited
                // int indexer and overwrites the matching slot in place. For example, a match at
                // the third entry writes slot 2, and the return comes before the append.
                int index = 0;
                lock (locker)
                {
                    foreach (var item in this)
                    {
                        if (item.Name == name)
                        {
                            this[index] = value;
                            return;
                        }
                        index++;
                    }
                    base.Add(value);
                }
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                // Yields names from a ToArray snapshot that is taken when enumeration begins,
                // rather than from the live list.
                foreach (var item in ToArray())
                {
                    yield return item.Name;
                }
            }
        }

        public bool ContainsKey(string v)
        {
            lock (locker)
            {
                foreach (var param in this)
                {
                    if (param.Name == v)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public new void Clear()
        {
            lock (locker)
            {
                // Clear is the only place that resets TotalReported.
                TotalReported = 0;

                base.Clear();
            }
        }

        public new void Add(MAVLinkParam item)
        {
            this[item.Name] = item;
        }

        public new void AddRange(IEnumerable<MAVLinkParam> collection)
        {
            lock (locker)
            {
                base.AddRange(collection);
            }
        }


        /// <summary>
        /// Builds a fresh name-to-value dictionary from a snapshot. If two entries share a name,
        /// the later entry's value wins.
        /// </summary>
        public static implicit operator Dictionary<string, double>(MAVLinkParamList list)
        {
            Dictionary<string, double> nlist = new Dictionary<string, double>();

            foreach (MAVLinkParam item in list.ToArray())
            {
                nlist[item.Name] = item.Value;
            }

            return nlist;
        }
    }
}
