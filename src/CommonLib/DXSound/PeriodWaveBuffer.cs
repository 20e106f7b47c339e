/*
 * Stores one cycle of a waveform as evenly spaced samples over the phase range [0, 1] and returns
 * linearly interpolated values for any phase. InitializeBuffer precomputes each sample's phase and
 * the slope to the next sample, taking the samples either from supplied data or from a shape
 * InitializeWaveForm generates. GetValue wraps the phase, finds the segment by binary search and
 * interpolates along it.
 */
using System;

namespace CommonLib.DXSound
{
    class PeriodWaveBuffer
    {
        /// <summary>
        /// m_waveData holds the samples, m_x the phase of each sample, and m_cf the slope from each
        /// sample to the next.
        /// </summary>
        protected double[] m_waveData = null;
        protected double[] m_cf = null;
        protected double[] m_x = null;

        public PeriodWaveBuffer(double[] waveData)
        {
            this.InitializeBuffer(waveData);
        }

        public PeriodWaveBuffer(WaveFormType type, int len)
        {
            this.InitializeWaveForm(type, len);
        }

        #region 初期化

        public void InitializeBuffer(double[] waveData)
        {
            m_waveData = waveData;

            int dataCount = m_waveData.Length;
            int maxWavePos = m_waveData.Length - 1;
            // The first sample sits at phase 0 and the last at phase 1; for example, 5 samples
            // give step 0.25 and phases 0, 0.25, 0.5, 0.75 and 1.
            double step = 1.0 / maxWavePos;
            m_x = new double[dataCount];
            for (int i = 0; i < dataCount; i++)
            {
                m_x[i] = step * i;
            }
            m_cf = new double[dataCount];
            for (int i = 0; i < maxWavePos; i++)
            {
                m_cf[i] = (m_waveData[i + 1] - m_waveData[i]) / step;
            }
            // The last sample has no next one, so its slope is 0 and phase 1 returns that sample
            // exactly.
            m_cf[maxWavePos] = 0;
        }

        public void InitializeWaveForm(WaveFormType type, int len)
        {
            double[] waveData = new double[len];

            switch (type)
            {
                case WaveFormType.Sin:
                    // Dividing by len - 1 puts the last sample at 2π, so both ends of the cycle
                    // are 0.
                    double sinCoeff = 2.0 * Math.PI / (len - 1);
                    for (int i = 0; i < len; i++)
                    {
                        waveData[i] = Math.Sin(i * sinCoeff);
                    }
                    break;

                case WaveFormType.Saw:
                    double sawCoeff = 2.0 / (len - 1);
                    for (int i = 0; i < len; i++)
                    {
                        waveData[i] = sawCoeff * i - 1.0;
                    }
                    break;

                case WaveFormType.Square:
                    // The first len / 2 samples are -1 and the rest 1. Interpolation turns the
                    // jump into a ramp one sample spacing wide.
                    int halfLen = len / 2;
                    for (int i = 0; i < len; i++)
                    {
                        if (i < halfLen)
                        {
                            waveData[i] = -1.0;
                        }
                        else
                        {
                            waveData[i] = 1.0;
                        }
                    }
                    break;

                case WaveFormType.Tri:
                    halfLen = len / 2;
                    // For example, len 8 gives halfLen 4 and slope 0.5, producing -1, -0.5, 0,
                    // 0.5, 1, 0.5, 0, -0.5.
                    double triCoeff = 2.0 / halfLen;
                    for (int i = 0; i < len; i++)
                    {
                        if (i < halfLen)
                        {
                            waveData[i] = triCoeff * i - 1.0;
                        }
                        else
                        {
                            waveData[i] = 3.0 - triCoeff * i;
                        }
                    }
                    break;

                case WaveFormType.HalfSaw:
                    // HalfSaw rises from 0 to 1, and HalfTri climbs from 0 to 1 and falls back, so
                    // both stay non-negative.
                    sawCoeff = 1.0 / (len - 1);
                    for (int i = 0; i < len; i++)
                    {
                        waveData[i] = sawCoeff * i;
                    }
                    break;

                case WaveFormType.HalfTri:
                    halfLen = len / 2;
                    triCoeff = 1.0 / halfLen;
                    for (int i = 0; i < len; i++)
                    {
                        if (i < halfLen)
                        {
                            waveData[i] = triCoeff * i;
                        }
                        else
                        {
                            waveData[i] = 2.0 - triCoeff * i;
                        }
                    }
                    break;
            }

            InitializeBuffer(waveData);
        }

        #endregion

        #region 値の取得

        public double GetValue(double period)
        {
            #region 不正な値を補正
            // The phase is wrapped into [0, 1]: -1.3 truncates to -1 and becomes 0.7, -0.3 becomes
            // 0.7, and 2.25 becomes 0.25, while exactly 1 is kept.
            if (period < 0)
            {
                int intCnt = (int)period;
                period -= (intCnt - 1);
            }
            else if (period > 1)
            {
                int intCnt = (int)period;
                period -= intCnt;
            }
            #endregion

            // Binary search.
            int pos_left = 0;
            // Trace with 5 samples and phase 0.6: the middle at x 0.5 moves left to 3, the middle
            // at 0.75 moves right to 2, and the loop ends. Because x[3] is greater than 0.6, the
            // step back picks segment 2.
            int pos_right = m_waveData.Length - 1;
            while (pos_left < pos_right)
            {
                int pos_middle = (pos_left + pos_right) / 2;
                if (m_x[pos_middle] < period)
                    pos_left = pos_middle + 1;
                else
                    pos_right = pos_middle - 1;
            }
            if (m_x[pos_left] > period) pos_left--;
            // The result is the segment's start value plus its slope times the distance in phase,
            // so w[2] + cf[2] * 0.1 in the trace above.
            return m_waveData[pos_left] + m_cf[pos_left] * (period - m_x[pos_left]);
        }

        public double this[double period]
        {
            get
            {
                return this.GetValue(period);
            }
        }

        #endregion

        public enum WaveFormType
        {
            Sin,
            Saw,
            Square,
            Tri,
            HalfSaw,
            HalfTri
        }
    }
}
