/*
 * Fits a cubic spline with zero curvature at both ends and evaluates it at any x. Set solves a
 * tridiagonal system by forward elimination and back substitution, using m_dx and m_dy as scratch
 * before they hold the knot x and y values. Get binary-searches the interval and evaluates its
 * cubic.
 */
using System;

namespace CommonLib.MathProc
{
	class Spline
	{
		protected Int32 m_len;
		public Int32 Length
		{
			get
			{
				return m_len;
			}
		}

		public double this[double x]
		{
			get
			{
				return Get( x );
			}
		}

		public Spline(): this( new double[3] ){}

		protected double[] m_dx = null;
		protected double[] m_dy = null;
		protected double[] m_cf = null;
		public Spline( double[] v )
		{
			Set( v );
		}
		public Spline( double[] x, double[] y )
		{
			Set( x, y );
		}

		public void Set( double[] x, double[] y )
		{
			Int32 i;
			Int32 n = x.Length;

			m_len = n;
			m_dx = new double[n];
			m_dy = new double[n];
			m_cf = new double[n];
			// m_cf holds one sixth of each knot's second derivative, zero at both ends; Set needs
			// at least three points with x ascending.
			m_cf[0] = 0;
			m_cf[n - 1] = 0;
			for( i = 0; i < n - 1; i++ )
			{
				m_dy[i] = x[i + 1] - x[i];
				m_dx[i + 1] = (y[i + 1] - y[i]) / m_dy[i];
			}
			m_cf[1] = m_dx[2] - m_dx[1] - m_dy[0] * m_cf[0];
			m_dx[1] = 2 * (x[2] - x[0]);
			for( i = 1; i < n - 2; i++ )
			{
				double a = m_dy[i] / m_dx[i];
				m_cf[i + 1] = m_dx[i + 2] - m_dx[i + 1] - m_cf[i] * a;
				m_dx[i + 1] = 2 * (x[i + 2] - x[i]) - m_dy[i] * a;
			}
			m_cf[n - 2] = m_cf[n - 2] - m_dy[n - 2] * m_cf[n - 1];
			for( i = n - 2; i > 0; i-- )
				m_cf[i] = (m_cf[i] - m_dy[i] * m_cf[i + 1]) / m_dx[i];
			for( i = 0; i < n; i++ )
			{
				m_dx[i] = x[i];
				m_dy[i] = y[i];
			}
		}

		public void Set( double[] v )
		{
			Int32 n = v.Length;
			double[] x = new double[n];
			// Spaces x evenly over [0, 1]: five values give 0, 0.25, 0.5, 0.75 and 1.
			double dif = 1.0 / (n - 1);

			for( Int32 i = 0; i < n; i++ )
			{
				x[i] = dif * i;
			}

			Set( x, v );
		}

		public double Get( double x )
		{
			Int32 i, i1, i2;

			i1 = 0;
			i2 = m_len - 1;
			while( i1 < i2 )
			{
				i = (i1 + i2) / 2;
				if( m_dx[i] < x )
					i1 = i + 1;
				else
					i2 = i;
			}
			// Steps back from the first knot not below x to the start of its interval; x outside
			// the knots extrapolates the end cubic. For example, x 0.3 over knots 0, 0.25, 0.5
			// uses [0.25, 0.5] with s 0.05.
			if( i1 > 0 )
				i1--;
			double dif = m_dx[i1 + 1] - m_dx[i1];
			double s = x - m_dx[i1];

			double val =
				(((m_cf[     i1 + 1] - m_cf[     i1]) * s / dif + m_cf[ i1] * 3) * s +
				 ((m_dy[i1 + 1] - m_dy[i1]) / dif - (m_cf[i1] * 2 + m_cf[i1 + 1]) * dif)) * s +
				m_dy[i1];
			return val;
		}
	}
}
