/*
 * Holds one channel's name, its sampling frequency (1 until set) and a sample list read on demand
 * through the given getter.
 */
using System;

namespace Meflib
{
    public class Channel
    {
        public string Name { get; set; }

        public double SamplingFrequency { get; set; } = 1;

        public LongList<int> Samples { get; set; }

        public Channel(string name, Action<long, long, int[]> itemGetter, long samples)
        {
            Name = name;
            Samples = new LongList<int>(itemGetter, samples);
        }
    }
}
