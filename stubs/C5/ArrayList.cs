// Stands in for the C5 collections library, of which the tool touches only the list type that the
// command-line parser returns its leftover arguments in.
using System.Collections.Generic;

namespace C5
{
    /// <summary>
    /// A list of items that can also say whether it is empty.
    /// </summary>
    public class ArrayList<T> : List<T>
    {
        /// <summary>
        /// True when the list holds no items.
        /// </summary>
        public bool IsEmpty
        {
            get { return Count == 0; }
        }
    }
}
