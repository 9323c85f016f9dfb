/*
 * Opens a native MEF session and fails fast if the handle is zero. It then builds one Channel per
 * native channel, loads the sampling frequencies and converts the start and end times from Unix
 * microseconds. Every read goes through the single shared handle. The handle is freed only by the
 * finalizer, so the channels' getters, which capture this object, also keep the handle alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Meflib
{
    public class MefSession
    {
        // Session reference
        private IntPtr session;
        public IList<Channel> Channels { get; set; }
        public double SamplingFrequency { get; private set; }

        public DateTime StartTime { get; }
        public DateTime EndTime { get; }

        public MefSession(string sessPath, string password)
        {
            session = MefInterface.ReadMEFSession(sessPath, password);
            if (session == IntPtr.Zero)
            {
                throw new InvalidOperationException("Invalid MEF session path or password.");
            }

            // The name array must be sized before the native call fills it. Array indexes become
            // the channel indexes passed to every later call.
            var numChannels = MefInterface.GetNumChannels(session);
            var channelNames = new IntPtr[numChannels];
            MefInterface.ReadSessionChannelNames(session, channelNames);
            Channels = channelNames
                .Select((p, i) => CreateChannel(Marshal.PtrToStringAnsi(p), i))
                .ToArray();
            LoadChannelSamplingFrequencies();

            StartTime = DateTimeUtils.FromUnixTimestampMicroseconds(MefInterface.GetSessionStartTime(session));
            EndTime = DateTimeUtils.FromUnixTimestampMicroseconds(MefInterface.GetSessionEndTime(session));
        }

        /// <summary>
        /// The session frequency is the largest of the native session value and every channel
        /// value. For example, a session value of 0 becomes 1, and channels at 256 and 512 Hz give
        /// 512. With no channels, Max throws.
        /// </summary>
        private void LoadChannelSamplingFrequencies()
        {
            SamplingFrequency = MefInterface.ReadSamplingFrequency(session);
            if (SamplingFrequency == 0)
            {
                SamplingFrequency = 1; // sometimes there is no record, just assume 1 Hz
            }

            for (int i = 0; i < Channels.Count; i++)
            {
                Channels[i].SamplingFrequency = MefInterface.ReadChannelSamplingFrequency(session, i);
            }
            SamplingFrequency = Math.Max(SamplingFrequency, Channels.Select(x => x.SamplingFrequency).Max());
        }

        private Channel CreateChannel(string name, int index)
        {
            // The end passed by LongList is exclusive and the buffer length equals end minus
            // start, which matches the native contract.
            return new Channel(name, (start, end, buffer) => MefInterface.ReadSamples(session, index, start, end, buffer),
                MefInterface.ReadChannelNumberOfSamples(session, index));
        }

        public long ReadChannelNumberOfSamples(int channelIndex)
        {
            return MefInterface.ReadChannelNumberOfSamples(session, channelIndex);
        }

        /// <summary>
        /// A channel that is not in Channels gives IndexOf -1, and the range check below rejects
        /// it.
        /// </summary>
        public IList<float> ReadSamples(Channel channel, long startSample, long endSample) =>
            ReadSamplesFloat(Channels.IndexOf(channel), startSample, endSample);

        public IList<float> ReadSamplesTime(Channel channel, long startTime, long endTime) =>
            ReadSamplesFloatTime(Channels.IndexOf(channel), startTime, endTime);

        private IList<int> ReadSamples(int channelIndex, long start, long end)
        {
            if (channelIndex < 0 || channelIndex >= Channels.Count)
            {
                throw new ArgumentOutOfRangeException("channelIndex", channelIndex, String.Empty);
            }

            // A negative length, where end is before start, makes this allocation throw.
            var output = new int[end - start];
            MefInterface.ReadSamples(session, channelIndex, start, end, output);
            return output;
        }

        private IList<int> ReadSamplesTime(int channelIndex, long startTime, long endTime)
        {
            if (channelIndex < 0 || channelIndex >= Channels.Count)
            {
                throw new ArgumentOutOfRangeException("channelIndex", channelIndex, String.Empty);
            }

            double samplingFrequency = Channels[channelIndex].SamplingFrequency;
            // Converts the microsecond span to a sample count and adds 1 for the end sample. For
            // example, 2,000,000 µs at 500 Hz gives 1001 slots.
            var bufferSize = (int) ((endTime - startTime) / 1000000.0 * samplingFrequency)+1;
            var output = new int[bufferSize];
            MefInterface.ReadSamplesTime(session, channelIndex, startTime, endTime, output);
            return output;
        }

        private IList<float> ReadSamplesFloat(int channelIndex, long startSample, long endSample)
        {
            // Missing samples become NaN, and every other value is widened to float.
            return ReadSamples(channelIndex, startSample, endSample)
                .Select(i => i == MefInterface.MEF_NAN ? Single.NaN : (float) i)
                .ToList();
        }

        private IList<float> ReadSamplesFloatTime(int channelIndex, long startTime, long endTime)
        {
            // Time-based reads map MEF_NAN to NaN, as index-based reads do.
            return (from i in ReadSamplesTime(channelIndex, startTime, endTime)
                    select i == MefInterface.MEF_NAN ? Single.NaN : (float) i)
                .ToList();
        }

        /// <summary>
        /// The zero check matters because the finalizer also runs when the constructor threw after
        /// getting no handle.
        /// </summary>
        ~MefSession()
        {
            if (session != IntPtr.Zero)
            {
                MefInterface.FreeMEFSession(session);
            }
        }
    }
}
