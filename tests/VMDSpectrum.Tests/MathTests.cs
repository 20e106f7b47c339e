/*
 * Checks the FFT helper and the interpolation classes against cases whose answers can be worked
 * out by hand. Sines of whole cycles put their energy in one bin, and short arrays cover the
 * windows, mirrors and interpolation. Near compares element by element to 9 decimal places.
 */
using System;
using System.Linq;
using CommonLib.MathProc;
using Xunit;

namespace VMDSpectrum.Tests
{
    public class MathTests
    {
        /// <summary>
        /// Exactly cycles periods fit in len samples, so a length-len transform puts the sine in
        /// bin cycles.
        /// </summary>
        static double[] Sine(int len, double cycles, double amp = 1)
        {
            return Enumerable.Range(0, len).Select(i => amp * Math.Sin(2 * Math.PI * cycles * i / len)).ToArray();
        }

        static void Near(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], actual[i], 9);
            }
        }

        [Fact]
        public void ForwardThenInverseGivesTheInputBack()
        {
            double[] input = { 3, -1, 4, 1, -5, 9, 2, -6 };
            FFT fft = new FFT(8);
            fft.Translation((double[])input.Clone());
            fft.TranslationInverse();
            Near(input, fft.Real);
            Near(new double[8], fft.Imag);
        }

        [Fact]
        public void SpectrumPeaksAtTheSineBinWithItsPowerPhaseAndLogScale()
        {
            FFT fft = new FFT(64);
            fft.Translation(Sine(64, 5));
            double[] amp = fft.Absolute();
            Assert.Equal(32, amp.Length);
            Assert.Equal(5, Array.IndexOf(amp, amp.Max()));
            // N/2 scaled by 1/sqrt(N)
            Assert.Equal(4, amp[5], 9);
            Assert.Equal(16, fft.Absolute2()[5], 9);
            // A sine is a cosine a quarter turn late, so its phase is -π/2.
            Assert.Equal(-Math.PI / 2, fft.Phase()[5], 9);
            fft.AbsoluteHalfCut = false;
            // With the half cut off, mirror bin 64 − 5 = 59 shows the same magnitude.
            Assert.Equal(4, fft.Absolute()[59], 9);

            // The default is 20·log10 (10 → 20), and a given factor replaces the 20 (10·log10 10 =
            // 10); 0 gives double.MinValue.
            Assert.Equal(new[] { 20, double.MinValue }, FFT.ConvertLogScale(new double[] { 10, 0 }));
            Assert.Equal(new[] { 10.0 }, FFT.ConvertLogScale(new double[] { 10 }, 10));

            fft.SetAmpPhase(new double[] { 8 }, new double[] { Math.PI / 2 });
            Assert.Equal(8, fft.Imag[0], 9);
            Assert.Equal(0, fft.Real[1]);
        }

        [Fact]
        public void WindowsAndMirrorsHaveTheirShapes()
        {
            // The Hunning values fit 0.5 − 0.5·cos(2πn/(N−1)), giving 0.75 at n = 1 of 4. The
            // Humming values fit 0.54 − 0.46·cos, giving 0.08 at the ends.
            Near(new[] { 0, 0.75, 0.75, 0 }, FFT.GetWindowFunction(FFT.WindowFunctionType.Hunning, 4));
            Near(new[] { 0.08, 1, 0.08 }, FFT.GetWindowFunction(FFT.WindowFunctionType.Humming, 3));
            Near(new[] { 1.0, 1.0 }, FFT.GetWindowFunction(FFT.WindowFunctionType.Square, 2));
            Near(new double[] { 0, 3, 0 }, FFT.MultipleWindowFunc(new double[] { 2, 3, 4 }, FFT.WindowFunctionType.Hunning));

            // The length doubles: the input, then 0 at index N, then the input reversed without
            // its first value. The origin mirror negates that reversed half.
            Assert.Equal(new double[] { 1, 2, 3, 4, 0, 4, 3, 2 }, FFT.CreateMirrorData(new double[] { 1, 2, 3, 4 }));
            Assert.Equal(new double[] { 1, 2, 0, -2 }, FFT.CreateOriginMirrorData(new double[] { 1, 2 }));

            FFT fft = new FFT(4);
            fft.SetReal(new double[] { 1, 2, 9, 9 });
            fft.SetImag(new double[] { 5, 6, 9, 9 });
            // Bins below N/2 stay, bin N/2 becomes 0, and the upper half is the conjugate of the
            // lower: Real mirrored, Imag negated.
            fft.Mirroring();
            Assert.Equal(new double[] { 1, 2, 0, 2 }, fft.Real);
            Assert.Equal(new double[] { 5, 6, 0, -6 }, fft.Imag);
        }

        [Fact]
        public void FiltersKeepTheirSideOfTheCutoff()
        {
            double[] low = Sine(64, 2);
            double[] high = Sine(64, 20, 0.5);
            double[] mixed = low.Zip(high, (a, b) => a + b).ToArray();
            FFT fft = new FFT(64);

            double[] kept = (double[])mixed.Clone();
            // Cutoff 10 lies between the 2-cycle and 20-cycle parts, so each filter returns just
            // one of them, and mixed is left unchanged.
            Near(low, fft.LPF(mixed, 64, 10));
            Near(high, fft.HPF(mixed, 64, 10));
            Assert.Equal(kept, mixed);
        }

        [Fact]
        public void AutoCorrelationPeaksAtThePeriodAndCrossingKeepsTheLength()
        {
            double[] periodic = Sine(64, 8);
            double[] ac = FFT.AutoCorrelation(periodic, true, null);
            Assert.Equal(64, ac.Length);
            Assert.Equal(1, ac[0], 9);
            // Past lag 0, the highest peak is one period, 64 / 8 = 8 samples.
            Assert.Equal(8, Array.IndexOf(ac, ac.Skip(1).Max()));

            double[] circular = FFT.AutoCorrelation_Periodic(periodic, true, new FFT(64));
            // Circular correlation over whole periods is exactly 1 at the period and -1 at half of
            // it.
            Assert.Equal(1, circular[8], 9);
            Assert.Equal(-1, circular[4], 9);
            Assert.Equal(Sine(64, 8), periodic);

            double[] src = Sine(4196, 300);
            double[] crossed = FFT.WaveCrossing(src, 1024, 256);
            // The length is kept, the 100 samples from 4096 on come back unchanged, and input
            // shorter than 1024 gives null.
            Assert.Equal(src.Length, crossed.Length);
            Assert.Equal(src.Skip(4096), crossed.Skip(4096));
            Assert.Null(FFT.WaveCrossing(new double[100], 1024, 256));
            Assert.Equal(src.Length, FFT.WaveCrossing(src, 1024, 1024).Length);
        }

        [Fact]
        public void InterpolationsGiveValuesAtAndBetweenPoints()
        {
            Linear linear = new Linear(new double[] { 0, 1, 3 }, new double[] { 0, 2, 6 });
            Assert.Equal(2, linear[1]);
            Assert.Equal(1, linear[0.5]);
            Assert.Equal(4, linear[2]);
            // Linear holds its end values outside its points, while LinearInterpolation extends
            // its line past them (3 → 6).
            Assert.Equal(0, linear[-1]);
            Assert.Equal(6, linear[5]);
            Assert.Equal(5, new Linear(new double[] { 4, 6 })[0.5]);

            LinearInterpolation line = new LinearInterpolation(0, 0, 2, 4);
            Assert.Equal(2, line.Get(1));
            Assert.Equal(6, line.Get(3));

            Spline straight = new Spline(new double[] { 0, 1, 2, 3, 4 }, new double[] { 1, 3, 5, 7, 9 });
            Assert.Equal(6, straight[2.5], 9);
            Assert.Equal(11, straight[5], 9);
            // The one-argument Spline spreads its points over 0..1: 0.5 is index 2, value 4, and
            // 0.625 is index 2.5, between 4 and 9.
            Spline square = new Spline(new double[] { 0, 1, 4, 9, 16 });
            Assert.Equal(5, square.Length);
            Assert.Equal(4, square[0.5], 9);
            Assert.InRange(square[0.625], 6.0, 7.0);
        }
    }
}
