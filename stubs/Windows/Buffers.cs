// Stand-in for Windows.Storage.Streams.IBuffer (WinRT) and the byte[]/IBuffer extensions of
// System.Runtime.WindowsRuntime: a buffer over a byte array.
using System;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    public sealed class Buffer : IBuffer
    {
        internal readonly byte[] Data;
        private uint _length;

        public Buffer(uint capacity) : this(new byte[capacity], 0) { }

        internal Buffer(byte[] data, uint length)
        {
            Data = data;
            _length = length;
        }

        public uint Capacity => (uint)Data.Length;

        public uint Length
        {
            get => _length;
            set
            {
                if (value > Capacity) throw new ArgumentOutOfRangeException(nameof(value));
                _length = value;
            }
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new global::Windows.Storage.Streams.Buffer(source, (uint)source.Length);
        }

        public static byte[] ToArray(this IBuffer source) => ToArray(source, 0, (int)source.Length);

        public static byte[] ToArray(this IBuffer source, uint sourceIndex, int count)
        {
            if (sourceIndex + (long)count > source.Length) throw new ArgumentException("The buffer holds fewer bytes.");
            var result = new byte[count];
            Array.Copy(Data(source), sourceIndex, result, 0, count);
            return result;
        }

        public static byte GetByte(this IBuffer source, uint byteOffset)
        {
            if (byteOffset >= source.Length) throw new ArgumentOutOfRangeException(nameof(byteOffset));
            return Data(source)[byteOffset];
        }

        /// <summary>
        /// Only this stub's own Buffer can be read: any other IBuffer is refused with
        /// ArgumentException, whereas the library reads the bytes of any Windows buffer.
        /// </summary>
        private static byte[] Data(IBuffer source) =>
            (source as global::Windows.Storage.Streams.Buffer ?? throw new ArgumentException("Unknown buffer type.", nameof(source))).Data;
    }
}
