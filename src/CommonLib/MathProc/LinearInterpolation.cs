/*
 * Evaluates the straight line through two points, storing its slope and intercept.
 */
namespace CommonLib.MathProc {
	class LinearInterpolation {
		private double m_a = 0;
		private double m_b = 0;

		public LinearInterpolation() {
		}

		public LinearInterpolation(double x1, double y1, double x2, double y2) {
			Set( x1, y1, x2, y2 );
		}

		public void Set(double x1, double y1, double x2, double y2) {
			m_a = (y2 - y1) / (x2 - x1);
			m_b = y1 - m_a * x1;
		}

		public double Get(double x) {
			return m_a * x + m_b;
		}

	}
}
