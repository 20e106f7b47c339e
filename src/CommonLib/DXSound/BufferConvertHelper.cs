/*
 * Converts between the raw PCM samples of a DirectSound secondary buffer and arrays of doubles.
 * GetBufferType reduces the buffer's format to one of four layouts: 8 or 16 bits, with one or two
 * channels. The reading path splits interleaved stereo into per-channel arrays and scales the
 * integers to about [-1, 1]. The writing path clamps with Normalize, scales back to integers,
 * re-interleaves, and for 16-bit flattens the shorts into bytes. All methods are static and keep
 * no state, and the in-place overloads write into arrays the caller supplies.
 */
using System;
using System.Text;

using Microsoft.DirectX.DirectSound;

namespace CommonLib.DXSound
{
    class BufferConvertHelper
    {
        #region 構造体定義

        /// <summary>
        /// None stands for any format other than 8 or 16 bits with one or two channels.
        /// </summary>
        public enum BufferType
        {
            None,
            ByteMonaural,
            ByteStereo,
            ShortMonaural,
            ShortStereo
        }

        internal struct ByteMonaural
        {
            public byte[] Data;
        }

        internal struct ByteStereo
        {
            public byte[] Left;
            public byte[] Right;
        }

        internal struct ShortMonaural
        {
            public short[] Data;
        }

        internal struct ShortStereo
        {
            public short[] Left;
            public short[] Right;
        }

        #endregion

        /// <summary>
        /// Chooses the layout from bit depth and channel count alone. Any other combination, such
        /// as 24-bit or six channels, stays None, and the switches in NormalizeSoundBuffer turn
        /// None into an exception.
        /// </summary>
        public static BufferType GetBufferType(SecondaryBuffer buf)
        {
            BufferType type = BufferType.None;

            // ビット幅が8ビットの時
            if (buf.Format.BitsPerSample == 8)
            {
                // モノラルの時
                if (buf.Format.Channels == 1)
                {
                    type = BufferType.ByteMonaural;
                }

                // ステレオの時
                else if (buf.Format.Channels == 2)
                {
                    type = BufferType.ByteStereo;
                }
            }

            // ビット幅が16ビットの時
            else if (buf.Format.BitsPerSample == 16)
            {
                // モノラルの時
                if (buf.Format.Channels == 1)
                {
                    type = BufferType.ShortMonaural;
                }

                // ステレオの時
                else if (buf.Format.Channels == 2)
                {
                    type = BufferType.ShortStereo;
                }
            }

            return type;
        }

        #region 分割

        public static ByteMonaural ConvertByteMonaural(byte[] data)
        {
            // Clone returns a new array, so later changes to the result do not reach the caller's
            // data.
            return new ByteMonaural()
            {
                Data = (byte[])data.Clone()
            };
        }

        public static ByteStereo ConvertByteStereo(byte[] data)
        {
            ByteStereo stero = new ByteStereo();

            // The input is interleaved as L,R,L,R. Integer halving drops a trailing odd sample:
            // for example, 5 bytes give 2 frames and data[4] is ignored.
            int length = data.Length / 2;
            stero.Left = new byte[length];
            stero.Right = new byte[length];

            int sourcePos = 0;
            for (int i = 0; i < length; i++)
            {
                stero.Left[i] = data[sourcePos++];
                stero.Right[i] = data[sourcePos++];
            }

            return stero;
        }

        public static ShortMonaural ConvertShortMonaural(short[] data)
        {
            return new ShortMonaural()
            {
                Data = (short[])data.Clone()
            };
        }

        public static ShortStereo ConvertShortStereo(short[] data)
        {
            ShortStereo stero = new ShortStereo();

            // This is the same de-interleaving as ConvertByteStereo, applied to 16-bit samples.
            int length = data.Length / 2;
            stero.Left = new short[length];
            stero.Right = new short[length];

            int sourcePos = 0;
            for (int i = 0; i < length; i++)
            {
                stero.Left[i] = data[sourcePos++];
                stero.Right[i] = data[sourcePos++];
            }

            return stero;
        }
        #endregion

        #region 正規化

        public static double[] NormalizeBytes(byte[] data)
        {
            int len = data.Length;
            double[] output = new double[len];

            // (2^8 - 1) / 2の逆数
            const double coef = 1.0 / 127.5;

            // byte.MaxValue / 2 is integer division and gives 127, so the unsigned midpoint 127
            // maps to 0 and 191 maps to 64 / 127.5, about 0.502.
            for (int i = 0; i < len; i++)
            {
                // byte型　 [0, 255] -> [-1, 1]
                output[i] = (data[i] - byte.MaxValue / 2) * coef;
            }
            return output;
        }

        /// <summary>
        /// This is the same conversion, written into the caller's dst, which must hold at least
        /// src.Length elements. The same array is returned, so NormalizeSoundBuffer can refill its
        /// arrays without allocating.
        /// </summary>
        public static double[] NormalizeBytes(byte[] src, ref double[] dst)
        {
            int len = src.Length;

            // (2^8 - 1) / 2の逆数
            const double coef = 1.0 / 127.5;

            for (int i = 0; i < len; i++)
            {
                // byte型　 [0, 255] -> [-1, 1]
                dst[i] = (src[i] - byte.MaxValue / 2) * coef;
            }
            return dst;
        }

        /// <summary>
        /// Signed 16-bit samples are only scaled, because their zero is already the midpoint; for
        /// example, 16384 becomes about 0.5.
        /// </summary>
        public static double[] NormalizeShorts(short[] data)
        {
            int len = data.Length;
            double[] output = new double[len];

            // (2^15 - 1)の逆数
            const double coef = 1.0 / 32767.0;

            for (int i = 0; i < len; i++)
            {
                // short型　[-32768, 32767] -> [-1, 1]
                output[i] = data[i] * coef;
            }
            return output;
        }

        /// <summary>
        /// This is the in-place form of NormalizeShorts; dst must hold at least src.Length
        /// elements.
        /// </summary>
        public static double[] NormalizeShorts(short[] src, ref double[] dst)
        {
            int len = src.Length;

            // (2^15 - 1)の逆数
            const double coef = 1.0 / 32767.0;

            for (int i = 0; i < len; i++)
            {
                // short型　[-32768, 32767] -> [-1, 1]
                dst[i] = src[i] * coef;
            }
            return dst;
        }

        #endregion

        #region バッファ化 (整数に変換)

        /// <summary>
        /// Scales by 32767 and casts, which truncates toward zero: 0.5 gives 16383.5, stored as
        /// 16383. UpdateBuffer clamps the input to [-1, 1] before calling this.
        /// </summary>
        public static short[] BufferizeShort(double[] buf)
        {
            int len = buf.Length;
            short[] result = new short[len];
            const double coef = short.MaxValue;

            for (int i = 0; i < len; i++)
            {
                // [-2147483648 , 2147483647] ~ [-1, 1] -> [-32768, 32767]
                result[i] = (short)(buf[i] * coef);
            }
            return result;
        }

        /// <summary>
        /// Interleaves the two channels into L,R pairs, so the result is twice left.Length long.
        /// right must be at least as long as left, because i / 2 picks frame k for slots 2k and
        /// 2k+1.
        /// </summary>
        public static short[] BufferizeShort(double[] left, double[] right)
        {
            int len = left.Length * 2;
            short[] result = new short[len];
            const double coef = short.MaxValue;

            for (int i = 0; i < len; i += 2)
            {
                // [-2147483648 , 2147483647] ~ [-1, 1] -> [-32768, 32767]
                result[i] = (short)(left[i / 2] * coef);
                result[i + 1] = (short)(right[i / 2] * coef);
            }
            return result;
        }

        public static byte[] BufferizeByte(double[] buf)
        {
            int len = buf.Length;
            byte[] result = new byte[len];

            // ([-1, 1] + 1) * 127.5 がベスト
            // 例: [-1, 0 ,1] -> [0, 127.5, 255]   
            const double coef = 127.5;

            // The cast truncates, so 0.0 gives 127.5 and is stored as 127, while 1.0 gives exactly
            // 255.
            for (int i = 0; i < len; i++)
            {
                result[i] = (byte)((buf[i] + 1) * coef);
            }
            return result;
        }

        /// <summary>
        /// This is the byte counterpart of the stereo BufferizeShort: frame k goes to positions 2k
        /// and 2k+1.
        /// </summary>
        public static byte[] BufferizeByte(double[] left, double[] right)
        {
            int len = left.Length * 2;
            byte[] result = new byte[len];

            // ([-1, 1] + 1) * 127.5 がベスト
            // 例: [-1, 0 ,1] -> [0, 127.5, 255]   
            const double coef = 127.5;

            for (int i = 0; i < len; i += 2)
            {
                result[i] = (byte)((left[i / 2] + 1) * coef);
                result[i + 1] = (byte)((right[i / 2] + 1) * coef);
            }
            return result;
        }

        /// <summary>
        /// Splits each sample into two bytes in BitConverter's machine byte order. n samples give
        /// 2n bytes, the raw stream that UpdateBuffer writes for 16-bit formats.
        /// </summary>
        public static byte[] ShortsToBytes(short[] buf)
        {
            int len = buf.Length;
            byte[] result = new byte[len * 2];

            int resultPos = 0;
            for (int i = 0; i < len; i++)
            {
                byte[] bytes = BitConverter.GetBytes(buf[i]);
                result[resultPos++] = bytes[0];
                result[resultPos++] = bytes[1];
            }
            return result;
        }

        #endregion

        #region その他

        /// <summary>
        /// Clamps in place to [-1, 1] instead of rescaling: 1.7 becomes 1.0 and -3 becomes -1.0.
        /// NaN fails both comparisons and is left as it is.
        /// </summary>
        public static void Normalize(double[] buf)
        {
            int count = buf.Length;
            for (int i = 0; i < count; i++)
            {
                buf[i] = buf[i] < -1.0 ? -1.0 : buf[i];
                buf[i] = buf[i] > 1.0 ? 1.0 : buf[i];
            }
        }

        #endregion
    }
}
