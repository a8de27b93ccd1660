/*
 * Splits a comma-separated result string into a queue of fields, trimming newline characters from
 * both ends of each, then hands the fields out in order as strings, ints or doubles.
 */
using System;
using System.Collections.Generic;

namespace Platform.Ext
{
    public class ResultQueue : Queue<string>
    {
        public ResultQueue(string results)
        {
            foreach (string single in results.Split(','))
            {
                Enqueue(single.Trim('\n'));
            }
        }
        public int DequeueInt()
        {
            // "1E3" parses to 1000 and "5.0" to 5, but a nonzero fraction such as "5.5" throws
            // OverflowException.
            return int.Parse(Dequeue(), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent);
        }
        public double DequeueDouble()
        {
            return double.Parse(Dequeue());
        }
    }
}
