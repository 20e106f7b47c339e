using System;
using System.IO;
using System.Text;

using Microsoft.DirectX.DirectSound;

namespace CommonLib.DXSound
{
    class WaveFileHelper
    {
        /// <summary>
        /// Writes the buffer as a PCM wave file: the RIFF/WAVE header, a 16-byte fmt chunk from the
        /// buffer's format, and a data chunk holding all of the buffer's bytes.
        /// </summary>
        public static void SaveWaveFile(string filePath, SecondaryBuffer buffer)
        {
            byte[] data = (byte[])buffer.Read(0, typeof(byte), LockFlag.None, buffer.Caps.BufferBytes);
            WaveFormat format = buffer.Format;

            using (BinaryWriter writer = new BinaryWriter(new FileStream(filePath, FileMode.Create)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // Size of everything after this field: "WAVE", the fmt chunk and the data chunk.
                writer.Write(4 + (8 + 16) + (8 + data.Length));
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));

                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)format.FormatTag);
                writer.Write(format.Channels);
                writer.Write(format.SamplesPerSecond);
                writer.Write(format.AverageBytesPerSecond);
                writer.Write(format.BlockAlign);
                writer.Write(format.BitsPerSample);

                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(data.Length);
                writer.Write(data);
            }
        }
    }
}
