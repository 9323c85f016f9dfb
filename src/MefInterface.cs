/*
 * Declares the native entry points used to read MEF sessions. All of them take the IntPtr handle
 * returned by ReadMEFSession, and that handle must be passed to FreeMEFSession exactly once. Each
 * [Out] array is allocated by the caller and filled by the native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Meflib
{
    internal static class MefInterface
    {
        /// <summary>
        /// Sentinel for a missing sample. MefSession turns this value into float NaN.
        /// </summary>
        internal static readonly int MEF_NAN = Int32.MinValue;

        /// <summary>
        /// Returns IntPtr.Zero on a bad path or password, and MefSession treats that as failure.
        /// </summary>
        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_read_MEF_session")]
        internal static extern IntPtr ReadMEFSession(string sessPath, string password);

        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_free_session")]
        internal static extern void FreeMEFSession(IntPtr session);

        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_get_sampling_frequency")]
        internal static extern double ReadSamplingFrequency(IntPtr session);

        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_get_channel_sampling_frequency")]
        internal static extern double ReadChannelSamplingFrequency(IntPtr session, int channelIndex);

        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_read_session_start_time")]
        internal static extern Int64 GetSessionStartTime(IntPtr session);

        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_read_session_end_time")]
        internal static extern Int64 GetSessionEndTime(IntPtr session);

        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_get_num_channels")]
        internal static extern int GetNumChannels(IntPtr session);

        /// <summary>
        /// Fills one pointer to an ANSI string per channel. The caller sizes the array from
        /// GetNumChannels and reads the strings with PtrToStringAnsi.
        /// </summary>
        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_read_session_channel_names")]
        internal static extern int ReadSessionChannelNames(IntPtr session, [MarshalAs(UnmanagedType.LPArray)] [Out] IntPtr[] channelNames);

        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_read_channel_number_of_samples")]
        internal static extern Int64 ReadChannelNumberOfSamples(IntPtr session, int channelIndex);

        /// <summary>
        /// Callers pass an end that is one past the last sample and size output to end minus start,
        /// so the native side writes that many values.
        /// </summary>
        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_read_samples")]
        internal static extern Int64 ReadSamples(IntPtr session, int channelIndex, Int64 startSample, Int64 endSample, [MarshalAs(UnmanagedType.LPArray)] [Out] Int32[] output);

        /// <summary>
        /// Times are in microseconds. Callers size output from the channel frequency, because this
        /// call does not say how many samples it will write.
        /// </summary>
        [DllImport("meflib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DLL_read_samples_time")]
        internal static extern Int64 ReadSamplesTime(IntPtr session, int channelIndex, Int64 startTime, Int64 endTime, [MarshalAs(UnmanagedType.LPArray)] [Out] Int32[] output);
    }
}
