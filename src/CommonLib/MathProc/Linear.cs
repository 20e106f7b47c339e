/*
 * Piecewise linear interpolation over sample points: Set copies the points and precomputes each
 * segment's slope, and Get finds a point's segment by binary search and clamps values outside the
 * range to the end samples.
 */
namespace CommonLib.MathProc {
	class Linear {
		public double this[ double x ] {
			get {
				return Get( x );
			}
		}

		public Linear() : this(new double[2]) {
		}
		private double[] m_dx = null;
		private double[] m_dy = null;
		/// <summary>
		/// Slope of the segment ending at each index; index 0 is unused and stays 0.
		/// </summary>
		private double[] m_cf = null;


		public Linear(double[] x, double[] y) {
			Set( x, y );
		}

		public Linear(double[] v) {
			Set( v );
		}

		public void Set(double[] x, double[] y) {
			if (x.Length < 2) {
				// 2点以上無ければ無意味
				return;
			}
			if (x.Length != y.Length) {
				// X,Yの長さが違う
				return;
			}

			m_dx = (double[])x.Clone();
			m_dy = (double[])y.Clone();

			int n = x.Length;
			m_cf = new double[n];

			m_cf[0] = 0;
			for (int i = 1; i < n; i++) {
				double dx = x[i] - x[i - 1];
				// Duplicate x values get slope 0 rather than a division by zero.
				if (dx == 0) {
					m_cf[i] = 0;
					continue;
				}
				m_cf[i] = (y[i] - y[i - 1]) / dx;
			}
		}

		public void Set(double[] v) {
			int n = v.Length;
			double[] x = new double[n];
			// Spreads the samples evenly over 0 to 1, for example three values at 0, 0.5 and 1.
			double dif = 1.0 / (n - 1);
			for (int i = 0; i < n; i++) {
				x[i] = dif * i;
			}
			Set( x, v );
		}

		public double Get(double x) {
			int l = 0;
			int r = m_cf.Length - 1;
			if (x <= m_dx[l]) {
				return m_dy[l];
			}
			if (m_dx[r] <= x) {
				return m_dy[r];
			}

			// Finds the first index whose x is at least the query; x must be ascending. For x
			// {0,1,2}, y {0,10,30} and Get(1.5), l becomes 2 and the result is 0.5*20+10=20.
			while (l < r) {
				int m = (l + r) / 2;
				if (m_dx[m] < x) {
					l = m + 1;
				} else {
					r = m;
				}
			}
			return (x - m_dx[l - 1]) * m_cf[l] + m_dy[l - 1];
		}
	}
}
