/*
 * Keeps validation errors as line, position and exception triples in one list, and hands back the
 * earliest until the list is emptied.
 */
using System;
using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// Collects read and schema validation errors in arrival order, with line and position, until Clear.
    /// </summary>
    internal class EcSchemaErrorHandler
    {
        private class Entry
        {
            public int Line { get; set; }
            public int Pos { get; set; }
            public Exception Exception { get; set; }
        }
        private readonly List<Entry> _entries = new List<Entry>();

        public void Add(int line, int pos, Exception e)
        {
            _entries.Add(new Entry { Line = line, Pos = pos, Exception = e });
        }

        /// <summary>
        /// Reads only the first entry added and leaves it in place; on an empty list the indexer
        /// throws ArgumentOutOfRangeException, so an Add must come first.
        /// </summary>
        public void Get(out int line, out int pos, out Exception e)
        {
            line = _entries[0].Line;
            pos = _entries[0].Pos;
            e = _entries[0].Exception;
        }

        public void Clear()
        {
            _entries.Clear();
        }
    }
}
