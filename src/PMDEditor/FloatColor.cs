/*
 * Holds a color as four float components, where 1 means full intensity and the default is opaque
 * white. It converts to and from System.Drawing.Color by scaling by 255.
 */
using System;
using System.Linq;

using System.Drawing;

namespace PMDEditor
{
	class FloatColor
	{
		public float Alpha = 1;
		public float Red = 1;
		public float Green = 1;
		public float Blue = 1;

		public FloatColor(){}

		public FloatColor( FloatColor fcolor )
		{
			Alpha = fcolor.Alpha;
			Red = fcolor.Red;
			Green = fcolor.Green;
			Blue = fcolor.Blue;
		}

		public FloatColor( Color color )
		{
			FloatColor fc = FromColor( color );
			Alpha = fc.Alpha;
			Red = fc.Red;
			Green = fc.Green;
			Blue = fc.Blue;
		}

		public FloatColor( float a, float r, float g, float b )
		{
			Alpha = a;
			Red = r;
			Green = g;
			Blue = b;
		}

		public FloatColor( float r, float g, float b )
		{
			Alpha = 1;
			Red = r;
			Green = g;
			Blue = b;
		}

		public Color ToColor()
		{
			return ToColor( this );
		}

		private static int changeScale( float value )
		{
			// Truncates and then clamps: 0.5 gives 127, 1.2 gives 255 and -0.1 gives 0, so a round
			// trip from 0.5 returns about 0.498.
			return Math.Min( Math.Max( (int)(255 * value), 0 ), 255 );
		}

		private static float changeScaleTo( int value )
		{
			return (float)( value / 255.0 );
		}

		public static Color ToColor( FloatColor fcolor )
		{
			int a = changeScale( fcolor.Alpha );
			int r = changeScale( fcolor.Red );
			int g = changeScale( fcolor.Green );
			int b = changeScale( fcolor.Blue );

			return Color.FromArgb( a, r, g, b );
		}

		public static FloatColor FromColor( Color color )
		{
			float a = changeScaleTo( color.A );
			float r = changeScaleTo( color.R );
			float g = changeScaleTo( color.G );
			float b = changeScaleTo( color.B );
			return new FloatColor( a, r, g, b );
		}
	}
}
