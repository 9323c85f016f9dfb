/*
 * Presents a sequence of Count items that are fetched only when a slice is asked for, through a
 * callback that fills a fresh buffer. No items are kept between reads.
 */
using System;

namespace Meflib
{
    public class LongList<T>
    {
        public long Count { get; }
        private Action<long, long, T[]> itemGetter;

        public LongList(Action<long, long, T[]> itemGetter, long count)
        {
            Count = count;
            this.itemGetter = itemGetter;
        }

        public T[] this[long start, int count]
        {
            get
            {
                // A slice that runs past the end is clipped. For example, with Count 100, start 90
                // and count 20, the buffer holds the 10 items from 90 up to 100.
                if (start + count > Count)
                {
                    count = (int) (Count - start);
                }
                var buffer = new T[count];
                this.itemGetter(start, start + count, buffer);
                return buffer;
            }
        }
    }
}
