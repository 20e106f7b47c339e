/*
 * Exposes a DirectSound secondary buffer as a sliding window of double samples in about [-1, 1]
 * that can be read, edited and written back. Initialize sizes the Buffer, Left and Right arrays to
 * the window and checks the layout from the buffer's format. Read fills those arrays from
 * CurrentPosition, remembers that position and advances by MoveSize. UpdateBuffer then clamps the
 * arrays, converts them back through BufferConvertHelper and writes them to the remembered
 * position. Positions and sizes count frames and become byte offsets through BlockAlign, while
 * ReadBuffer reads any range into fresh arrays without touching this state.
 */
using System;
using System.Collections.Generic;

using Microsoft.DirectX.DirectSound;

namespace CommonLib.DXSound
{
    class NormalizeSoundBuffer
    {
        /// <summary>
        /// All reads and writes go to this buffer, and its format is looked up again on every read
        /// and write to choose the conversion.
        /// </summary>
        protected SecondaryBuffer m_buf = null;

        public SecondaryBuffer DxBuffer
        {
            get
            {
                return this.m_buf;
            }
        }

        /// <summary>
        /// Length in frames, computed as bytes divided by BlockAlign; for example, 176400 bytes of
        /// 16-bit stereo at 4 bytes per frame give 44100 frames.
        /// </summary>
        public int Count
        {
            get
            {
                // バイト数に正規化してきるわけではないので、
                // ビット幅、チャンネル数はファイル読み込みの時の設定でよろしく。
                return this.m_buf.Caps.BufferBytes / this.UnitByteSize;
            }
        }

        /// <summary>
        /// Indexes the window filled by the last Read, not the whole sound, so valid indices run up
        /// to BufferSize - 1.
        /// </summary>
        public double this[int index]
        {
            get
            {
                return this.Buffer[index];
            }
        }
        /// <summary>
        /// Yields BufferSize values from Buffer, including the zero padding left when the last Read
        /// reached the end of the sound.
        /// </summary>
        public System.Collections.Generic.IEnumerator<double> GetEnumerator()
        {
            for (int i = 0; i < this.m_bufferSize; i++)
            {
                yield return this.Buffer[i];
            }

            yield break;
        }

        public enum BufferForStereo
        {
            Average,
            Left,
            Right
        }
        public BufferForStereo BufferForStereoType = BufferForStereo.Average;

        /// <summary>
        /// 正規化された数値のバッファ。
        /// モノラルの場合はLeftとRightにこれの参照が入っている
        /// </summary>
        public double[] Buffer = null;

        /// <summary>
        /// ステレオのときの左のバッファ
        /// </summary>
        public double[] Left = null;

        /// <summary>
        /// ステレオのときの右のバッファ
        /// </summary>
        public double[] Right = null;

        /// <summary>
        /// Setting this calls Initialize, which reallocates all three arrays and resets the
        /// position to 0, so the current window is discarded.
        /// </summary>
        public int BufferSize
        {
            get { return m_bufferSize; }
            set { this.Initialize(this.m_buf, value, this.MoveSize); }
        }

        /// <summary>
        /// Frames moved by each MoveNext or MovePrev. A step smaller than BufferSize gives
        /// overlapping windows; for example, size 1024 with step 512 advances half a window per
        /// Read.
        /// </summary>
        public int MoveSize
        {
            get { return m_moveSize; }
            set { m_moveSize = value; }
        }

        /// <summary>
        /// Bytes per frame, taken from BlockAlign: 1 for 8-bit mono and 4 for 16-bit stereo.
        /// </summary>
        public int UnitByteSize
        {
            get { return this.m_buf.Format.BlockAlign; }
        }

        public int CurrentPosition
        {
            get { return m_curPosition; }
            // An out-of-range value is still stored but does not seek the DirectSound buffer, so
            // IsEndPosition becomes true and Read returns false. An in-range value also sets the
            // DirectSound buffer's position to value times BlockAlign bytes.
            set
            {
                // ポジションをセットする際に、不正な値をはじく
                if (value < 0 || !(this.Count > value))
                {
                    m_curPosition = value;
                }
                else
                {
                    this.m_buf.SetCurrentPosition(this.UnitByteSize * value);
                    m_curPosition = value;
                }
            }
        }

        /// <summary>
        /// ポジションが範囲外かどうか
        /// </summary>
        public bool IsEndPosition
        {
            get
            {
                // Valid positions are 0 to Count - 1; with Count 1000, position 1000 already
                // counts as the end.
                return m_curPosition < 0 || !(this.Count > m_curPosition);
            }
        }

        /// <summary>
        /// ポジションは0から始まる
        /// </summary>
        protected int m_bufferSize = 0;
        /// <summary>
        /// Frames added or subtracted by MoveNext and MovePrev.
        /// </summary>
        protected int m_moveSize = 0;
        protected int m_curPosition = 0;
        // The position of the window last read, which UpdateBuffer writes back to.
        protected int m_readPosition = 0;

        /// <summary>
        /// Uses a default window and step of 1024 frames each.
        /// </summary>
        public NormalizeSoundBuffer(SecondaryBuffer buffer)
            : this(buffer, 1024, 1024)
        {
        }

        /// <summary>
        /// If the manager returns null for the path, Initialize throws.
        /// </summary>
        public NormalizeSoundBuffer(string filePath, MDXSoundManager manager)
            : this(manager.GetSecondaryBuffer(filePath), 1024, 1024)
        {
        }

        public NormalizeSoundBuffer(SecondaryBuffer buffer, int bufferSize, int moveSize)
        {
            this.Initialize(buffer, bufferSize, moveSize);
        }

        #region 初期化関数

        /// <summary>
        /// バッファサイズと一度に移動させるサイズを指定して初期化
        /// </summary>
        public void Initialize(SecondaryBuffer buffer, int bufferSize, int moveSize)
        {
            if (buffer == null)
            {
                throw new Exception("不正なバッファです");
            }

            // m_buf must be assigned before CurrentPosition is set, because the setter reads Count
            // and UnitByteSize from it.
            this.m_buf = buffer;

            // ファイルに応じたバッファサイズに初期化
            m_bufferSize = bufferSize;
            m_moveSize = moveSize;
            // Setting the position goes through the setter, so for a non-empty sound it also seeks
            // the DirectSound buffer back to its start.
            this.CurrentPosition = 0;

            // 正規化バッファ初期化
            switch (BufferConvertHelper.GetBufferType(this.m_buf))
            {
                case BufferConvertHelper.BufferType.ByteMonaural:
                case BufferConvertHelper.BufferType.ShortMonaural:
                    // For mono, one array serves under all three names, so writing Left or Right
                    // also writes Buffer.
                    this.Buffer = new double[m_bufferSize];
                    this.Left = Buffer;
                    this.Right = Buffer;
                    break;

                case BufferConvertHelper.BufferType.ByteStereo:
                case BufferConvertHelper.BufferType.ShortStereo:
                    // For stereo, each channel gets its own array, and InnerReadBuffer fills
                    // Buffer with their average.
                    this.Buffer = new double[m_bufferSize];
                    this.Left = new double[m_bufferSize];
                    this.Right = new double[m_bufferSize];
                    break;

                default:
                    // Formats that GetBufferType reports as None are rejected here, before any
                    // array is allocated.
                    throw new Exception("サウンド形式が不正です");
            }
        }

        #endregion

        #region ポジションの移動

        /// <summary>
        /// ポジションを移動 移動系のメソッドはレートをここで処理
        /// </summary>
        public void MoveNext()
        {
            // The move goes through the CurrentPosition setter, so an in-range result also seeks
            // the DirectSound buffer.
            this.CurrentPosition += MoveSize;
        }

        /// <summary>
        /// ポジションを移動 移動系のメソッドはレートをここで処理
        /// </summary>
        public void MovePrev()
        {
            // The result can go negative; the setter stores it, and Read then returns false until
            // the position is set back in range.
            this.CurrentPosition -= MoveSize;
        }

        #endregion

        #region バッファ読み取り関数

        /// <summary>
        /// beginPosition and length count frames. The byte offset is frames times BlockAlign, but
        /// the Read count is in elements of the requested type, so stereo asks for length * 2
        /// values. Results go into the given arrays, which must hold at least length elements.
        /// </summary>
        protected void InnerReadBuffer(int beginPosition, int length, ref double[] buffer, ref double[] left, ref double[] right)
        {
            // セカンダリバッファからのポジション計算のために1サンプルあたりのバイト数を求める
            int begin = beginPosition * this.UnitByteSize;

            byte[] byteData = null;
            short[] shortData = null;

            switch (BufferConvertHelper.GetBufferType(this.m_buf))
            {
                case BufferConvertHelper.BufferType.ByteMonaural:
                    // The samples are copied by ConvertByteMonaural, and the normalised values are
                    // written into the caller's buffer array.
                    byteData = (byte[])this.m_buf.Read(begin, typeof(byte), LockFlag.None, length);
                    BufferConvertHelper.NormalizeBytes(BufferConvertHelper.ConvertByteMonaural(byteData).Data, ref buffer);
                    break;

                case BufferConvertHelper.BufferType.ByteStereo:
                    byteData = (byte[])this.m_buf.Read(begin, typeof(byte), LockFlag.None, length * 2);
                    BufferConvertHelper.ByteStereo byteStero = BufferConvertHelper.ConvertByteStereo(byteData);
                    BufferConvertHelper.NormalizeBytes(byteStero.Left, ref left);
                    BufferConvertHelper.NormalizeBytes(byteStero.Right, ref right);

                    // 各チャンネルの平均を計算
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        buffer[i] = (left[i] + right[i]) / 2;
                    }
                    break;

                case BufferConvertHelper.BufferType.ShortMonaural:
                    // Requesting typeof(short) makes Read return 16-bit elements directly, so no
                    // bytes have to be reassembled.
                    shortData = (short[])this.m_buf.Read(begin, typeof(short), LockFlag.None, length);
                    BufferConvertHelper.NormalizeShorts(BufferConvertHelper.ConvertShortMonaural(shortData).Data, ref buffer);
                    break;

                case BufferConvertHelper.BufferType.ShortStereo:
                    shortData = (short[])this.m_buf.Read(begin, typeof(short), LockFlag.None, length * 2);
                    BufferConvertHelper.ShortStereo shortStero = BufferConvertHelper.ConvertShortStereo(shortData);
                    BufferConvertHelper.NormalizeShorts(shortStero.Left, ref left);
                    BufferConvertHelper.NormalizeShorts(shortStero.Right, ref right);

                    // 各チャンネルの平均を計算
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        buffer[i] = (left[i] + right[i]) / 2;
                    }
                    break;

                default:
                    // An unsupported format throws here; ReadBuffer turns the exception into null,
                    // and Read turns it into false.
                    throw new Exception();
            }

        }

        /// <summary>
        /// Reads an arbitrary range into new arrays and leaves Buffer, Left, Right, CurrentPosition
        /// and m_readPosition untouched, so UpdateBuffer never writes these values back.
        /// </summary>
        public double[] ReadBuffer(int beginPosition, int length, out double[] left, out double[] right)
        {
            left = null;
            right = null;
            int endP = beginPosition + length;
            // 読み取りサイズがオーバーランしていれば縮小する
            if (!(this.Count >= endP)) { length = this.Count - beginPosition; }

            // 受け取る音の長さが0以下かサンプリング位置が負の数であったら失敗
            if (!(length > 0 && beginPosition >= 0))
            {
                return null;
            }

            double[] buffer = new double[length];
            left = new double[length];
            right = new double[length];

            try
            {
                InnerReadBuffer(beginPosition, length, ref buffer, ref left, ref right);
            }
            catch
            {
                // Any failure during the read makes all three results null together.
                buffer = null;
                left = null;
                right = null;
            }

            return buffer;
        }

        /// <summary>
        /// Returns only the mixed, or mono, values and discards the per-channel arrays.
        /// </summary>
        public double[] ReadBuffer(int beginPosition, int length)
        {
            double[] left;
            double[] right;
            return this.ReadBuffer(beginPosition, length, out left, out right);
        }

        /// <summary>
        /// バッファ読み込み 
        /// </summary>
        public bool Read()
        {
            // 読み取りサンプリング位置の負荷チェック
            if (!(this.CurrentPosition >= 0 && this.Count > this.CurrentPosition))
            {
                return false;
            }

            bool isCompleted = false;
            // A window that runs past the end reads the remaining frames and is padded with 0.
            int length = Math.Min(this.m_bufferSize, this.Count - this.CurrentPosition);
            // For example, with Count 2500, BufferSize 1024 and position 2048, 452 frames are read
            // and 572 are cleared. For mono, Left is Buffer, so this zeroes Buffer's tail
            // directly; for stereo, the averaging loop then writes 0 there.
            Array.Clear(this.Left, length, this.m_bufferSize - length);
            Array.Clear(this.Right, length, this.m_bufferSize - length);

            // If the read throws, the position is not advanced, m_readPosition keeps its old
            // value, and false is returned.
            try
            {
                this.InnerReadBuffer(this.CurrentPosition, length, ref this.Buffer, ref this.Left, ref this.Right);
                // The window's start is saved before MoveNext, so UpdateBuffer writes back where
                // the data came from and not to the advanced position.
                this.m_readPosition = this.CurrentPosition;
                this.MoveNext();
                isCompleted = true;
            }
            catch
            {
            }

            return isCompleted;
        }

        /// <summary>
        /// バッファ全部を一つのバッファに読み込む
        /// </summary>
        public bool ReadAll()
        {
            // Makes the whole sound one window. Initialize allocates arrays of all frames and
            // resets the position, so the single Read fills them and leaves CurrentPosition at
            // Count.
            int allSize = this.m_buf.Caps.BufferBytes / this.UnitByteSize;

            this.Initialize(this.m_buf, allSize, allSize);
            return this.Read();
        }
        #endregion

        #region バッファ書き込み

        /// <summary>
        /// Bufferを書き込む
        /// </summary>
        public void UpdateBuffer()
        {
            // Converts the current window back to the buffer's sample format and writes it over
            // the range last read. Call it after Read, once Buffer (mono) or Left and Right
            // (stereo) have been edited.
            byte[] writeBuffer = null;
            // Buffer, Left and Right are clamped to [-1, 1] before conversion. For stereo, Left
            // and Right are written.
            BufferConvertHelper.Normalize(this.Buffer);
            BufferConvertHelper.Normalize(this.Left);
            BufferConvertHelper.Normalize(this.Right);

            switch (BufferConvertHelper.GetBufferType(this.m_buf))
            {
                case BufferConvertHelper.BufferType.ByteMonaural:
                    writeBuffer = BufferConvertHelper.BufferizeByte(this.Buffer);
                    break;

                case BufferConvertHelper.BufferType.ByteStereo:
                    writeBuffer = BufferConvertHelper.BufferizeByte(this.Left, this.Right);
                    break;

                case BufferConvertHelper.BufferType.ShortMonaural:
                    // 16-bit layouts pass through shorts first and are then flattened, because
                    // Write is given a byte array here.
                    writeBuffer = BufferConvertHelper.ShortsToBytes(BufferConvertHelper.BufferizeShort(this.Buffer));
                    break;

                case BufferConvertHelper.BufferType.ShortStereo:
                    writeBuffer = BufferConvertHelper.ShortsToBytes(BufferConvertHelper.BufferizeShort(this.Left, this.Right));
                    break;

                default:
                    throw new Exception();
            }

            // The window goes back where it was read; a window past the end writes only the frames
            // inside the sound.
            int begin = this.m_readPosition * this.UnitByteSize;
            Array.Resize(ref writeBuffer, Math.Min(writeBuffer.Length, this.m_buf.Caps.BufferBytes - begin));
            this.m_buf.Write(begin, writeBuffer, LockFlag.None);
        }
        #endregion

        #region ファイル出力

        /// <summary>
        /// Returns false when there is no buffer. A failure in WaveFileHelper is shown in a message
        /// box and also returns false, so no exception reaches the caller.
        /// </summary>
        public bool SaveFile(string filePath)
        {
            bool isCompleted = false;

            if (m_buf == null)
            {
                return false;
            }

            try
            {
                WaveFileHelper.SaveWaveFile(filePath, m_buf);
                isCompleted = true;
            }
            catch (Exception e)
            {
                string msg = "NormalizeSoundBuffer - SaveFile" + Environment.NewLine + e.Message;
                System.Windows.Forms.MessageBox.Show(msg, "エラー", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            return isCompleted;
        }
        #endregion
    }
}
