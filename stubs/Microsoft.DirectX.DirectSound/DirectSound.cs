// Stand-in for Managed DirectX's Microsoft.DirectX.DirectSound, with only the members that this
// program calls. There is no sound device: a secondary buffer is a byte array, Play and Stop only
// keep the play state, and the cursors are the ones last set.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel
    {
        Normal = 1
    }

    public enum LockFlag
    {
        None = 0,
        EntireBuffer = 2
    }

    public enum BufferPlayFlags
    {
        Default = 0
    }

    public enum WaveFormatTag : short
    {
        Pcm = 1
    }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public int AverageBytesPerSecond;
        public short BlockAlign;
        public short BitsPerSample;
    }

    public class BufferDescription
    {
        public WaveFormat Format;
        public int BufferBytes;
    }

    public struct BufferCaps
    {
        public int BufferBytes;
    }

    public class Device : IDisposable
    {
        public void SetCooperativeLevel(Control owner, CooperativeLevel level)
        {
        }

        public void Dispose()
        {
        }
    }

    public class SecondaryBuffer : IDisposable
    {
        protected byte[] m_data;
        protected WaveFormat m_format;
        protected int m_position = 0;
        protected bool m_playing = false;

        public WaveFormat Format { get { return m_format; } }
        public BufferCaps Caps { get { return new BufferCaps() { BufferBytes = m_data.Length }; } }

        /// <summary>
        /// Loads a WAV file: its format and all of its sample bytes. A file that is not a readable
        /// WAV throws.
        /// </summary>
        public SecondaryBuffer(string fileName, Device device)
        {
            using (NAudio.Wave.WaveFileReader reader = new NAudio.Wave.WaveFileReader(fileName))
            {
                NAudio.Wave.WaveFormat f = reader.WaveFormat;
                m_format.FormatTag = (WaveFormatTag)f.Encoding;
                m_format.Channels = (short)f.Channels;
                m_format.SamplesPerSecond = f.SampleRate;
                m_format.AverageBytesPerSecond = f.AverageBytesPerSecond;
                m_format.BlockAlign = (short)f.BlockAlign;
                m_format.BitsPerSample = (short)f.BitsPerSample;
                m_data = new byte[reader.Length];
                reader.Read(m_data, 0, m_data.Length);
            }
        }

        public SecondaryBuffer(BufferDescription desc, Device device)
        {
            m_format = desc.Format;
            m_data = new byte[desc.BufferBytes];
        }

        /// <summary>
        /// Copies the bytes from the offset on into a new array of the element type; like a
        /// sound buffer, the read wraps around to the start.
        /// </summary>
        public Array Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
        {
            Array result = Array.CreateInstance(returnedDataType, ranks);
            byte[] bytes = new byte[Buffer.ByteLength(result)];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = m_data[(bufferStartingLocation + i) % m_data.Length];
            }
            Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
            return result;
        }

        /// <summary>
        /// Like a sound buffer, EntireBuffer starts the write at the buffer's start whatever the
        /// offset.
        /// </summary>
        public void Write(int bufferStartingLocation, Array data, LockFlag flag)
        {
            if (flag == LockFlag.EntireBuffer)
            {
                bufferStartingLocation = 0;
            }
            byte[] bytes = new byte[Buffer.ByteLength(data)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                m_data[(bufferStartingLocation + i) % m_data.Length] = bytes[i];
            }
        }

        public void SetCurrentPosition(int newPosition)
        {
            m_position = newPosition;
        }

        public void GetCurrentPosition(out int currentPlayPosition, out int currentWritePosition)
        {
            currentPlayPosition = m_position;
            currentWritePosition = m_position;
        }

        public void Play(int priority, BufferPlayFlags flags)
        {
            m_playing = true;
        }

        public void Stop()
        {
            m_playing = false;
        }

        public void Dispose()
        {
        }
    }
}
