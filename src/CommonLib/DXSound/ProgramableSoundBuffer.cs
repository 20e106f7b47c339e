/*
 * Synthesises sound into a DirectSound secondary buffer in 16-bit mono PCM at 44100 Hz, then plays
 * or saves it. The constructor fixes Format and creates a one-second buffer. SetWave and
 * SetProgramableWave fill it, either by stepping through a PeriodWaveBuffer's phase at a given
 * frequency or from ready-made samples, converting values in [-1, 1] to shorts.
 * SetProgramableWave, and SetWave with autoResize, first recreate the buffer at a new size. Play,
 * Stop and PlayPosition act on whichever buffer is current, and Dispose releases it.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;

namespace CommonLib.DXSound
{
    class ProgramableSoundBuffer : IDisposable
    {
        protected Microsoft.DirectX.DirectSound.Device m_device = null;
        protected SecondaryBuffer m_buffer = null;
        /// <summary>
        /// InitializeSoundBuffer reads this format when it creates a buffer, and BufferLength
        /// divides by its BlockAlign.
        /// </summary>
        public WaveFormat Format;
        public Microsoft.DirectX.DirectSound.Device Device { get { return m_device; } }
        public Microsoft.DirectX.DirectSound.SecondaryBuffer Buffer { get { return m_buffer; } }
        /// <summary>
        /// Length in samples; the initial one-second buffer of 88200 bytes gives 44100.
        /// </summary>
        public int BufferLength
        {
            get { return (this.m_buffer.Caps.BufferBytes / this.Format.BlockAlign); }
        }

        public ProgramableSoundBuffer(Microsoft.DirectX.DirectSound.Device device)
        {
            this.m_device = device;

            this.Format = new WaveFormat();
            this.Format.BitsPerSample = 16;
            this.Format.SamplesPerSecond = 44100;
            this.Format.Channels = 1;
            // One channel at 16 bits gives a BlockAlign of 2 bytes, and 2 × 44100 gives 88200
            // bytes per second.
            this.Format.BlockAlign = (short)(this.Format.Channels * this.Format.BitsPerSample / 8);
            this.Format.AverageBytesPerSecond = this.Format.BlockAlign * this.Format.SamplesPerSecond;
            this.Format.FormatTag = WaveFormatTag.Pcm;

            InitializeSoundBuffer(GetByteSizeFromSecond(1));
        }

        /// <summary>
        /// The old buffer is disposed first. If creation fails, a message box is shown and m_buffer
        /// stays null.
        /// </summary>
        public void InitializeSoundBuffer(int byteSize)
        {
            if (m_buffer != null)
            {
                m_buffer.Dispose();
                m_buffer = null;
            }

            BufferDescription bufdesc = new BufferDescription();
            bufdesc.Format = this.Format;
            bufdesc.BufferBytes = byteSize;

            try
            {
                m_buffer = new SecondaryBuffer(bufdesc, this.m_device);
            }
            catch (Exception e)
            {
                string msg = "ProgramableSoundBuffer - InitializeSoundBuffer" + Environment.NewLine + e.Message;
                MessageBox.Show(msg, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// For example, 2 seconds give 2 × 88200 = 176400 bytes.
        /// </summary>
        public int GetByteSizeFromSecond(int sec)
        {
            return this.Format.AverageBytesPerSecond * sec;
        }

        /// <summary>
        /// Converts a sample count to bytes; 1000 samples need 2000 bytes.
        /// </summary>
        public int GetByteSizeFromDataCount(int count)
        {
            return this.Format.BlockAlign * count;
        }

        #region (protected) ConvertShortAmplitude (振幅の正規化)

        /// <summary>
        /// Scales by 32766 and truncates toward zero: 1.0 gives 32766 and -0.5 gives -16383.
        /// </summary>
        protected short ConvertShortAmplitude(double normalizeAmp)
        {
            short COEFFICIENT = 32766;
            return (short)(COEFFICIENT * normalizeAmp);
        }

        #endregion


        public void SetWave(PeriodWaveBuffer periodWave, double basicFrequency, double amplitude)
        {
            short[] waveData = new short[this.BufferLength];

            // The phase advances by frequency / 44100 per sample; for example, 441 Hz gives 0.01,
            // one cycle every 100 samples. The phase keeps growing, and GetValue wraps it.
            double periodCoefficient = basicFrequency / this.Format.SamplesPerSecond;
            double period = 0;

            for (int i = 0; i < waveData.Length; i++)
            {
                waveData[i] = ConvertShortAmplitude(periodWave[period] * amplitude);
                period += periodCoefficient;
            }

            this.m_buffer.Write(0, waveData, LockFlag.EntireBuffer);
        }

        /// <summary>
        /// offset counts samples. With autoResize, a buffer too small for writeDataCount + offset
        /// is replaced by a new one of exactly that size, and earlier samples are not carried over.
        /// </summary>
        public void SetWave(double[] waveData, int offset, bool autoResize)
        {
            int writeDataCount = waveData.Length;
            if (autoResize)
            {
                if (this.BufferLength < writeDataCount + offset)
                {
                    this.InitializeSoundBuffer(this.GetByteSizeFromDataCount(writeDataCount + offset));
                }
            }

            short[] waveDataForBuffer = new short[writeDataCount];
            for (int i = 0; i < writeDataCount; i++)
            {
                waveDataForBuffer[i] = this.ConvertShortAmplitude(waveData[i]);
            }
            int startPos = offset * this.Format.BlockAlign;

            m_buffer.Write(startPos, waveDataForBuffer, LockFlag.None);
        }

        public void SetProgramableWave(PeriodWaveBuffer periodWave, double[] freqArray, double[] ampArray, int len)
        {
            // The buffer is always recreated to hold exactly len samples, and both arrays need at
            // least len entries.
            InitializeSoundBuffer(this.GetByteSizeFromDataCount(len));
            short[] waveData = new short[len];
            double periodCurFreq = 0;
            double period = 0;

            for (int i = 0; i < len; i++)
            {
                // Sample i uses the phase built from the frequencies of samples 0 to i - 1, so
                // freqArray[i] only affects the next sample.
                double wave = periodWave[period] * ampArray[i];
                wave = wave < -1.0 ? -1.0 : wave;
                wave = wave > 1.0 ? 1.0 : wave;

                waveData[i] = ConvertShortAmplitude(wave);

                periodCurFreq = freqArray[i] / this.Format.SamplesPerSecond;
                period += periodCurFreq;
            }
            this.m_buffer.Write(0, waveData, LockFlag.EntireBuffer);
        }

        public void Play()
        {
            // Rewinds to the start and plays once with the default flags.
            this.Buffer.SetCurrentPosition(0);
            this.Buffer.Play(0, BufferPlayFlags.Default);
        }

        public void Stop()
        {
            this.Buffer.Stop();
        }

        public int PlayPosition
        {
            // GetCurrentPosition reports the play cursor in bytes; dividing by BlockAlign (2)
            // gives the sample index.
            get { int playPosition, writePosition; this.Buffer.GetCurrentPosition(out playPosition, out writePosition); return playPosition; }
        }

        #region ファイル出力

        /// <summary>
        /// Returns false when there is no buffer, and turns save errors into a message box plus
        /// false.
        /// </summary>
        public bool SaveFile(string filePath)
        {
            bool isCompleted = false;

            if (m_buffer == null)
            {
                return false;
            }

            try
            {
                WaveFileHelper.SaveWaveFile(filePath, m_buffer);
                isCompleted = true;
            }
            catch (Exception e)
            {
                string msg = "ProgramableSoundBuffer - SaveFile" + Environment.NewLine + e.Message;
                MessageBox.Show(msg, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return isCompleted;
        }

        #endregion

        #region IDisposable メンバ

        public void Dispose()
        {
            // m_buffer is set to null after disposing, so a second call does nothing.
            if (m_buffer != null)
            {
                m_buffer.Dispose();
                m_buffer = null;
            }
        }

        #endregion
    }
}
