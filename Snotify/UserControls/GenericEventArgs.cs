/*
 * Event arguments carrying one value of any type. Empty creates a new instance holding default(T)
 * on every access.
 */
using System;

namespace Snotify.UserControls
{
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }

        public static GenericEventArgs<T> Empty
        {
            get
            {
                return new GenericEventArgs<T>(default(T));
            }
        }
    }
}
