using System;

namespace Meflib.Example
{
    /// <summary>
    /// Opens the session given on the command line and prints its times, rates and first samples.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <session folder> [password]");
                return 1;
            }

            MefSession session;
            try
            {
                session = new MefSession(args[0], args.Length > 1 ? args[1] : null);
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            Console.WriteLine($"Start: {session.StartTime:O}");
            Console.WriteLine($"End: {session.EndTime:O}");
            Console.WriteLine($"Sampling frequency: {session.SamplingFrequency} Hz");
            var start = DateTimeUtils.ToUnixTimeStampMicroseconds(session.StartTime);
            foreach (var channel in session.Channels)
            {
                Console.WriteLine($"{channel.Name}: {channel.SamplingFrequency} Hz, {channel.Samples.Count} samples");
                Console.WriteLine("  first samples: " + string.Join(" ", channel.Samples[0, 5]));
                // Four sample periods from the session's start: five slots, NaN before the channel starts.
                var end = start + (long) (4 * 1000000 / channel.SamplingFrequency);
                Console.WriteLine("  from the session's start: " + string.Join(" ", session.ReadSamplesTime(channel, start, end)));
            }
            return 0;
        }
    }
}
