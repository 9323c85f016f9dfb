/*
 * Tests opening a folder of per-channel text files, the start, end and rate derived from them, and
 * reading samples by index, by time and through a channel's sample view. The constructor writes
 * the same files into a fresh, randomly named temporary folder for each test, and Dispose deletes
 * that folder.
 */
using System;
using System.IO;
using Xunit;

namespace Meflib.Tests
{
    /// <summary>
    /// Each test reads a session in the stand-in reader's layout (stubs/meflib/meflib.c), written
    /// into a temporary folder: channel a at 4 Hz from 2 s with its sixth sample missing, channel b
    /// at 2 Hz from 3 s.
    /// </summary>
    public class MefSessionTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MefSessionTests()
        {
            Directory.CreateDirectory(path);
            // The first line of each file holds a rate in Hz and a start in microseconds, and the
            // second holds the samples. b is written before a, yet the session lists a first.
            File.WriteAllText(Path.Combine(path, "b.txt"), "2 3000000\n10 20 30 40 50\n");
            File.WriteAllText(Path.Combine(path, "a.txt"), "4 2000000\n1 2 3 4 5 -2147483648 7 8\n");
            File.WriteAllText(Path.Combine(path, "password"), "secret\n");
        }

        public void Dispose() => Directory.Delete(path, true);

        private MefSession Open() => new MefSession(path, "secret");

        [Fact]
        public void OpenGivesChannelsInOrderAndTimes()
        {
            var session = Open();
            Assert.Equal(new[] { "a", "b" }, new[] { session.Channels[0].Name, session.Channels[1].Name });
            Assert.Equal(DateTimeUtils.Epoch.AddSeconds(2), session.StartTime);
            // EndTime is the latest last-sample time: b's fifth sample falls at 3 s + 4 × 0.5 s =
            // 5 s, later than a's at 2 s + 7 × 0.25 s = 3.75 s.
            Assert.Equal(DateTimeUtils.Epoch.AddSeconds(5), session.EndTime);
        }

        [Fact]
        public void OpenThrowsOnWrongPasswordOrMissingFolder()
        {
            Assert.Throws<InvalidOperationException>(() => new MefSession(path, "wrong"));
            Assert.Throws<InvalidOperationException>(() => new MefSession(Path.Combine(path, "missing"), "secret"));
        }

        [Fact]
        public void SessionRateIsHighestChannelRate()
        {
            var session = Open();
            Assert.Equal(4, session.Channels[0].SamplingFrequency);
            Assert.Equal(2, session.Channels[1].SamplingFrequency);
            Assert.Equal(4, session.SamplingFrequency);
        }

        [Fact]
        public void ReadSamplesGivesRangeEndExclusiveWithNaNForMissing()
        {
            var session = Open();
            // The range 2 to 6 excludes 6, so it gives four values, and the sixth value in the
            // file (index 5) comes back as NaN.
            Assert.Equal(new[] { 3, 4, 5, float.NaN }, session.ReadSamples(session.Channels[0], 2, 6));
            var other = Open().Channels[0];
            // A channel from another open session is rejected, even though it has the same name.
            Assert.Throws<ArgumentOutOfRangeException>(() => session.ReadSamples(other, 0, 1));
        }

        [Fact]
        public void ReadSamplesTimeGivesNaNBeforeFirstSample()
        {
            var session = Open();
            // The window from 2 s to 4 s at 2 Hz gives five slots, both ends included. The two
            // slots before b starts at 3 s are NaN.
            Assert.Equal(new[] { float.NaN, float.NaN, 10, 20, 30 },
                session.ReadSamplesTime(session.Channels[1], 2000000, 4000000));
        }

        [Fact]
        public void ChannelSamplesAreClippedAtCount()
        {
            var session = Open();
            var samples = session.Channels[0].Samples;
            Assert.Equal(8, samples.Count);
            // Asking for five samples from index 6 returns only the two that exist.
            Assert.Equal(new[] { 7, 8 }, samples[6, 5]);
            Assert.Equal(5, session.ReadChannelNumberOfSamples(1));
        }
    }
}
