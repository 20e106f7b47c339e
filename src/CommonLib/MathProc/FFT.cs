/*
 * Computes radix-2 fast Fourier transforms over arrays whose length is a power of two, and builds
 * spectrum helpers, filters, autocorrelation and WaveCrossing on top of them. Setting Length
 * precomputes the bit-reversal table and twiddle factors and allocates Real and Imag. Each
 * transform runs in-place butterflies over the arrays it is given, then replaces Real and Imag
 * with new reordered and scaled arrays. Callers therefore follow one order: transform, read or
 * edit Real and Imag, then transform back.
 */
namespace CommonLib.MathProc
{
    using System;
    using System.Linq;

	class FFT
	{
		public enum WindowFunctionType
		{
			Square,
			Hunning,
			Humming,
		}


		/// <summary>
		/// Number of butterfly stages, taken as the truncated base-2 logarithm of the length.
		/// </summary>
		protected int m_ex;
		public int Length
		{
			get
			{
				return m_length;
			}
			// Reallocating only on a change keeps Real and Imag data when the same length is
			// assigned again; a new length discards them for zeroed arrays.
			set
			{
				if (m_length != value)
				{
					SetLength( value );
				}
			}
		}
		protected int m_length = 0;
		/// <summary>
		/// Each transform replaces Real and Imag with new arrays, so references taken earlier keep
		/// the old contents.
		/// </summary>
		public double[] Real = null;
		public double[] Imag = null;
		protected int[] m_bitIndex = null;
		protected double[] m_cos = null;
		protected double[] m_sin = null;

		/// <summary>
		/// When true, the instance Absolute, Absolute2 and Phase return only the first half of the
		/// bins.
		/// </summary>
		public bool AbsoluteHalfCut = true;


		public FFT( Int32 len )
		{
			Length = len;
		}

		/// <summary>
		/// Copies the values of the source's Real and Imag into this instance's own arrays rather
		/// than sharing them.
		/// </summary>
		public FFT( FFT fft )
		{
			Length = fft.Length;
			SetReal( fft.Real );
			SetImag( fft.Imag );
			AbsoluteHalfCut = fft.AbsoluteHalfCut;
		}

		protected void SetLength( Int32 len )
		{
			m_length = len;
			m_ex = (Int32)Math.Log( len, 2 );
			m_bitIndex = new Int32[len];
			m_sin = new double[len];
			m_cos = new double[len];
			Real = new double[len];
			Imag = new double[len];

			const double twoPi = 2 * Math.PI;
			double w = -twoPi / len;

			Int32 i, j, k;
			// ビット反転を配置する
			for( i = 0; i < len; i++ )
			{
				j = 0;
				// Reverses the low m_ex bits of i, which is the order the butterflies leave their
				// outputs in; with len 8, i = 1 (001) maps to 4 (100) and i = 3 (011) maps to 6
				// (110).
				for( k = 0; k < m_ex; k++ )
				{
					if( (i & (1 << k)) > 0 )
						j |= 1 << (m_ex - k - 1);
				}
				m_bitIndex[i] = j;

				// Holds the twiddle factor e^(-2πi·i/len) as separate cos and sin values; the
				// butterflies only index the first half of these tables.
				double d = w * i;
				m_sin[i] = Math.Sin( d );
				m_cos[i] = Math.Cos( d );
			}
		}


		public void SetReal( double[] data, Int32 len )
		{
			// Copies at most Length values; entries past len keep whatever the array held before.
			len = Math.Min( len, m_length );

			for( Int32 i = 0; i < len; i++ )
			{
				Real[i] = data[i];
			}
		}

		public void SetReal( double[] data )
		{
			// Passes Length as the count, so data must hold at least that many values.
			SetReal( data, m_length );
		}

		public void SetImag( double[] data, Int32 len )
		{
			len = Math.Min( len, m_length );

			for( Int32 i = 0; i < len; i++ )
			{
				Imag[i] = data[i];
			}
		}

		public void SetImag( double[] data )
		{
			SetImag( data, m_length );
		}

		public void SetAmpPhase( double[] amp, double[] phase )
		{
			// Converts polar to rectangular form, e.g. amplitude 2 at phase π/2 gives real 0 and
			// imaginary 2 (up to rounding); bins past the shorter input stay zero.
			Int32 len = Math.Min( Math.Min( amp.Length, phase.Length ), m_length );
			double[] real = new double[m_length];
			double[] imag = new double[m_length];

			for( Int32 i = 0; i < len; i++ )
			{
				real[i] = amp[i] * Math.Cos( phase[i] );
				imag[i] = amp[i] * Math.Sin( phase[i] );
			}

			SetReal( real );
			SetImag( imag );
		}



		public void Translation()
		{
			Translation( Real, Imag );
		}

		public void Translation( double[] data )
		{
			// The imaginary part is a fresh zero array, and the butterflies overwrite data itself,
			// which is why callers pass clones.
			double[] img = new double[m_length];
			Translation( data, img );
		}

		public void Translation( double[] real, double[] imag )
		{
			Translation( real, imag, false );
		}

		public void TranslationInverse()
		{
			TranslationInverse( Real, Imag );
		}

		public void TranslationInverse( double[] data )
		{
			double[] img = new double[m_length];
			TranslationInverse( data, img );
		}

		public void TranslationInverse( double[] real, double[] imag )
		{
			Translation( real, imag, true );
		}

		protected void Translation( double[] real, double[] imag, Boolean invFlag )
		{
			Int32 i, j, k, d, n;
			double x1, y1, x2, y2;

			Int32 m = m_length;
			Int32 delta = 1;
			// A flag of -1 negates every sine term, turning each twiddle into its conjugate for
			// the inverse transform.
			double flag = invFlag ? -1 : 1;

			// Works by decimation in frequency: each stage splits blocks of n into halves of m. In
			// an 8-point transform, stage 0 pairs k with k+4 using twiddles 0 to 3, and the last
			// stage pairs neighbours using twiddle 0 only.
			for( Int32 t = 0; t < m_ex; t++ )
			{
				n = m;
				m = m >> 1;
				i = 0;

				for( Int32 j1 = 0; j1 < delta; j1++ )
				{
					j = 0;

					for( Int32 k1 = 0; k1 < m; k1++ )
					{
						k = i + k1;
						d = k + m;
						x1 = real[k];
						y1 = imag[k];
						x2 = real[d];
						y2 = imag[d];
						// The top half receives the sum, and the bottom half receives the
						// difference rotated by twiddle j.
						real[k] = x1 + x2;
						imag[k] = y1 + y2;

						x1 -= x2;
						y1 -= y2;

						real[d] = x1 * m_cos[j] - y1 * flag * m_sin[j];
						imag[d] = x1 * flag * m_sin[j] + y1 * m_cos[j];

						j += delta;
					}

					i += n;
				}

				delta <<= 1;
			}

			// ビット反転を行って戻す
			double[] re = new double[m_length], im = new double[m_length];
			// Scaling by 1/√N in both directions makes a forward transform followed by an inverse
			// return the input; for N = 4, the values are halved each way.
			double scale = 1 / Math.Sqrt( m_length );
			// Gathers the bit-reversed outputs into new arrays; the arrays passed in keep the
			// unscaled, scrambled values.
			for( i = 0; i < m_length; i++ )
			{
				re[i] = real[m_bitIndex[i]] * scale;
				im[i] = imag[m_bitIndex[i]] * scale;
			}
			Real = re;
			Imag = im;
		}


		public double[] Absolute()
		{
			return Absolute( Real, Imag, AbsoluteHalfCut );
		}

		public static double[] Absolute( double[] real, double[] imag, Boolean halfCut )
		{
			Int32 len = Math.Min( real.Length, imag.Length );
			// halfCut keeps bins 0 to len/2−1, e.g. 4 of 8; for a real input, the dropped bins
			// mirror the kept ones.
			Int32 len2 = halfCut ? len / 2 : len;
			double[] amp = new double[len2];

			for( Int32 i = 0; i < len2; i++ )
			{
				amp[i] = Math.Sqrt(real[i] * real[i] + imag[i] * imag[i]);
			}

			return amp;
		}

		public double[] Absolute2()
		{
			return Absolute2( Real, Imag, AbsoluteHalfCut );
		}

		public static double[] Absolute2( double[] real, double[] imag, Boolean halfCut )
		{
			Int32 len = Math.Min( real.Length, imag.Length );
			Int32 len2 = halfCut ? len / 2 : len;
			double[] amp = new double[len2];

			for( Int32 i = 0; i < len2; i++ )
			{
				// Gives the squared magnitude without the square root; the autocorrelation methods
				// use it as a power spectrum.
				amp[i] = real[i] * real[i] + imag[i] * imag[i];
			}

			return amp;
		}

		public static double[] ConvertLogScale( double[] src, double cf )
		{
			Int32 len = src.Length;
			double[] dst = new double[len];

			for( Int32 i = 0; i < len; i++ )
			{
				// Zero gives double.MinValue where Log10 would return negative infinity; with cf
				// 20, an input of 10 gives 20 and 0.1 gives -20.
				if( src[i] != 0 )
				{
					dst[i] = cf * Math.Log10( src[i] );
				}
				else
				{
					dst[i] = double.MinValue;
				}
			}

			return dst;
		}

		public static double[] ConvertLogScale( double[] src )
		{
			return ConvertLogScale( src, 20 );
		}

		public double[] Phase()
		{
			return Phase( Real, Imag, AbsoluteHalfCut );
		}

		public static double[] Phase( double[] real, double[] imag, Boolean halfCut )
		{
			Int32 len = Math.Min( real.Length, imag.Length );
			Int32 len2 = halfCut ? len / 2 : len;
			double[] phase = new double[len2];

			for( Int32 i = 0; i < len2; i++ )
			{
				// Atan2 returns angles in (-π, π] and copes with a zero real part.
				phase[i] = Math.Atan2( imag[i], real[i] );
			}

			return phase;
		}

		public void Mirroring()
		{
			// Rebuilds full-length arrays from the first half of the bins: the real part is
			// mirrored, and the imaginary part is mirrored and negated. This gives X[N−k] = conj
			// X[k] for k from 1 to N/2−1.
			Int32 len = Length / 2;
			double[] tmpReal = new double[len];
			double[] tmpImag = new double[len];

			Array.Copy( Real, 0, tmpReal, 0, len );
			Array.Copy( Imag, 0, tmpImag, 0, len );

			Real = CreateMirrorData( tmpReal );
			Imag = CreateOriginMirrorData( tmpImag );
		}

		public double[] GetWindowFunction( WindowFunctionType type )
		{
			return GetWindowFunction( type, m_length );
		}

		public static double[] GetWindowFunction( WindowFunctionType type, Int32 length )
		{
			double[] wf = new double[length];
			// Dividing by length−1 makes the window symmetric, with its ends at i = 0 and i =
			// length−1. With length 5, Hunning gives 0, 0.5, 1, 0.5, 0 and Humming gives 0.08,
			// 0.54, 1, 0.54, 0.08.
			double cf = 2 * Math.PI / (length - 1);

			switch( type )
			{
				case WindowFunctionType.Square:
					for( Int32 i = 0; i < length; i++ )
					{
						wf[i] = 1;
					}
					break;

				case WindowFunctionType.Hunning:
					for( Int32 i = 0; i < length; i++ )
					{
						wf[i] = 0.5 * (1 - Math.Cos( cf * i ));
					}
					break;

				case WindowFunctionType.Humming:
					for( Int32 i = 0; i < length; i++ )
					{
						wf[i] = 0.54 - 0.46 * Math.Cos( cf * i );
					}
					break;
			}

			return wf;
		}

		public static double[] MultipleWindowFunc( double[] src, double[] windowFunc )
		{
			Int32 len = src.Length;

			for( Int32 i = 0; i < len; i++ )
			{
				// Multiplies src in place and returns that same array; windowFunc must be at least
				// as long as src.
				src[i] *= windowFunc[i];
			}

			return src;
		}

		public static double[] MultipleWindowFunc( double[] src, WindowFunctionType type )
		{
			Int32 len = src.Length;
			double[] wf = GetWindowFunction( type, len );

			for( Int32 i = 0; i < len; i++ )
			{
				src[i] *= wf[i];
			}

			return src;
		}

		public static double[] CreateMirrorData( double[] src )
		{
			Int32 len = src.Length;
			Int32 len2 = src.Length * 2;
			double[] dat = new double[len2];


			// Fills the first half with src and the top half backwards from src[1], so [a,b,c,d]
			// becomes [a,b,c,d,0,d,c,b]. Index N−k then holds src[k], and the middle bin is zero.
			for( Int32 i = 0; i < len - 1; i++ )
			{
				dat[i] = src[i];
				dat[len2 - i - 1] = src[i + 1];
			}
			dat[len - 1] = src[len - 1];
			dat[len] = 0;

			return dat;
		}

		public static double[] CreateOriginMirrorData( double[] src )
		{
			double[] dat = CreateMirrorData( src );

			Int32 len = dat.Length;

			// Negating the upper half turns [a,b,c,d] into [a,b,c,d,0,-d,-c,-b].
			for( Int32 i = len / 2; i < len; i++ )
			{
				dat[i] = -dat[i];
			}

			return dat;
		}

		public double[] LPF( double[] src, double Fs, double Fc )
		{
			return LPF( src, Fs, Fc, this );
		}

		public static double[] LPF( double[] src, double Fs, double Fc, FFT fft )
		{
			Int32 len = src.Length;
			// Converts the cutoff frequency to a bin: len 1024, Fs 48000 and Fc 1000 give m = 21
			// (21.3 truncated), so bins 21 to 1003 are cleared. When m is 0, Math.Min keeps n at
			// len−1 rather than len.
			Int32 m = (Int32)(Fc * len / Fs);
			Int32 n = Math.Min( len - m, len - 1 );

			// The copy leaves src untouched, and the butterflies run over fft.Length entries of
			// it.
			fft.Translation( (double[])src.Clone() );
			// Clears bins m through len-m, so the bins below the cutoff and their mirrored
			// negative-frequency partners are kept.
			for( Int32 i = m; i <= n; i++ )
			{
				fft.Real[i] = 0;
				fft.Imag[i] = 0;
			}
			fft.TranslationInverse();

			// Returns only the real part of the inverse.
			return (double[])fft.Real.Clone();
		}

		public double[] HPF( double[] src, double Fs, double Fc )
		{
			return HPF( src, Fs, Fc, this );
		}

		public static double[] HPF( double[] src, double Fs, double Fc, FFT fft )
		{
			Int32 len = src.Length;
			// With the same numbers as LPF (m = 21, n = 1003), bins 0 to 21 and 1003 to 1023 are
			// cleared, leaving 22 to 1002.
			Int32 m = (Int32)(Fc * len / Fs);
			Int32 n = len - m;

			fft.Translation( (double[])src.Clone() );
			// Clears DC up to bin m and their mirrored top bins, so only the middle band stays.
			for( Int32 i = 0; i <= m; i++ )
			{
				fft.Real[i] = 0;
				fft.Imag[i] = 0;
			}

			for( Int32 i = n; i < len; i++ )
			{
				fft.Real[i] = 0;
				fft.Imag[i] = 0;
			}

			fft.TranslationInverse();

			return (double[])fft.Real.Clone();
		}


		/*****************************************************

		* 自己相関関数

		*引数(double []) src : 入力データ（データ数は２のべき乗）

		*戻り値(double []) 出力データ

		******************************************************/

		public static double[] AutoCorrelation( double[] src, Boolean normalize, FFT fft2 )
		{
			/*

			 * x(n)の相関の計算

			 * ifft( |fft(x(n))|^2 ) でよいようだ。

			 */

			Int32 len = src.Length;
			// Zero-padding to twice the length stops the circular correlation from wrapping, so
			// lags 0 to len−1 match the linear autocorrelation.
			Int32 len2 = len * 2;
			double[] tmp;





			// A replacement transform is local only; a passed-in transform of the right length is
			// reused and left with AbsoluteHalfCut false and its Real and Imag overwritten.
			if( fft2 == null || fft2.Length != len2 )
				fft2 = new FFT( len2 );



			tmp = new double[len2];



			for( Int32 i = 0; i < len; i++ )
				tmp[i] = src[i];



			fft2.Translation( tmp );
			fft2.AbsoluteHalfCut = false;
			// Takes the inverse of the power spectrum with a zero imaginary part. After the
			// squaring and the 1/√N scaling in both directions, ret[k] equals the raw lag-k sum
			// divided by √(2·len).
			fft2.TranslationInverse( fft2.Absolute2() );

			double[] ret = new double[len];
			for( Int32 i = 0; i < len; i++ )
				// ここの符号は負だったり正だったり
				ret[i] = fft2.Real[i];

			// Dividing by the lag-0 value, the signal energy, makes ret[0] equal 1 and cancels the
			// scaling.
			if( normalize )
			{

				//   正規化を行う

				double inv = 1 / ret[0];

				for( Int32 i = 0; i < len; i++ )

					ret[i] *= inv;

			}



			return ret;

		}



		public static double[] AutoCorrelation_Periodic( double[] src, Boolean normalize, FFT fft )
		{
			Int32 len = src.Length;

			// Without padding, the lags wrap around, so the result is the circular autocorrelation
			// scaled by 1/√len.
			if( fft == null || fft.Length != len )
				fft = new FFT( len );
			/*

			 * x(n)の相関の計算

			 * ifft( |fft(x(n))|^2 ) でよいようだ。

			 */
			fft.Translation( (double[])src.Clone() );
			fft.AbsoluteHalfCut = false;
			fft.TranslationInverse( fft.Absolute2() );

			double[] ret = new double[len];
			for( Int32 i = 0; i < len; i++ )
				// ここの符号は負だったり正だったり
				ret[i] = fft.Real[i];

			if( normalize )
			{
				//   正規化を行う
				double inv = 1 / ret[0];

				for( Int32 i = 0; i < len; i++ )
					ret[i] *= inv;
			}

			return ret;
		}



		/*****************************************************

		 * ウェーブクロッシング

		 *src : 入力データ（データ数は２のべき乗）

		 *fftSize : FFT のサイズ

		 *moveSize : FFT をずらす量

		 ******************************************************/

		public static double[] WaveCrossing( double[] src, Int32 fftSize, Int32 moveSize )
		{

			Int32 sl = src.Length;

			if( sl < fftSize )

				return null;



			// Takes the largest multiple of moveSize not above sl. With sl 1000, fftSize 256 and
			// moveSize 128, end is 896, and samples 896 to 999 are copied through unchanged at the
			// end.
			Int32 end = moveSize * (sl / moveSize);

			double[] a = new double[fftSize];

			double[] b = new double[fftSize];



			Int32 i;

			// 前後 fftSize 分

			for( i = 0; i < fftSize; i++ )
			{

				a[i] = src[i];

				// a holds the first fftSize samples, and b holds the fftSize samples ending just
				// before end.
				b[fftSize - i - 1] = src[end - i - 1];

			}



			FFT fft = new FFT( fftSize );
			fft.AbsoluteHalfCut = false;

			fft.Translation( (double[])a.Clone() );

			// Magnitudes alone are kept, so the phase of the start and end blocks is dropped.
			double[] ar = fft.Absolute();

			fft.Translation( (double[])b.Clone() );

			double[] br = fft.Absolute();



			// With the numbers above, (896−256)/128 + 1 gives 6 frames at offsets 0 to 640, the
			// last ending at sample 895.
			Int32 count = (end - fftSize) / moveSize + 1;



			double x, y, y2;

			LinearInterpolation[] li = new LinearInterpolation[fftSize];

			double x0, xe;

			x0 = 0;

			xe = count - 1;

			for( i = 0; i < fftSize; i++ )
			{

				y = ar[i];

				y2 = br[i];

				// Each bin gets its own LinearInterpolation from (0, ar[i]) to (count−1, br[i]),
				// which is queried at frame index j below.
				li[i] = new LinearInterpolation( x0, y, xe, y2 );

			}

			double[] ret = new double[sl];

			Int32 ioff = 0;

			double[] ft = new double[fftSize];

			double[] wf = fft.GetWindowFunction( FFT.WindowFunctionType.Hunning );

			for( Int32 j = 0; j < count; j++ )
			{

				x = j;

				for( i = 0; i < fftSize; i++ )
				{

					// ft is refilled every frame because TranslationInverse overwrites it in
					// place.
					ft[i] = li[i].Get( x );

				}

				// The inverse uses a zero imaginary part, so each frame is built from magnitudes
				// alone.
				fft.TranslationInverse( ft );

				double[] tmp = MultipleWindowFunc( (double[])fft.Real.Clone(), wf );

				for( i = 0; i < fftSize; i++ )
				{

					// Overlap-add: frames that start moveSize apart are summed into ret.
					ret[i + ioff] += tmp[i];

				}

				ioff += moveSize;

			}

			// With the numbers above, i is 128, so the first and last 128 samples of the framed
			// range get windowed raw samples added.
			i = Math.Min( fftSize / 2, moveSize );

			for( Int32 j = 0; j < i; j++ )
			{

				// Adds the windowed raw start and end samples back in; i is at most half of fftSize,
				// so wf[i + j] stays inside it.
				ret[j] += a[j] * wf[i + j];

				ret[end - j - 1] += b[fftSize - j - 1] * wf[i - j - 1];

			}

			for( i = end; i < sl; i++ )
			{

				ret[i] = src[i];

			}



			return ret;

		}

	}
}
