/*
 * Turns a progress fraction into a frozen arc on a unit circle around the origin, starting at the
 * top and running clockwise. A fraction of 1 or more becomes a full circle built from two half
 * arcs, since one ArcTo cannot end on its own start point.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace AlvaNex.Class
{
	internal class RoundProgressPathConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool wholePie = ((double)value) >= 1;

			var angle = 2.0 * Math.PI * (double)value;
			var arcVector = new System.Windows.Vector(0, -1);
			// E.g. 0.25 gives angle π/2 and end point (1, 0), right of centre; WPF's y axis points
			// down, so (0, -1) is the top.
			var endVector = new System.Windows.Vector(Math.Sin(angle), -Math.Cos(angle));
			var center = new System.Windows.Point(0, 0);

			var geometry = new StreamGeometry();
			using (var ctx = geometry.Open())
			{
				var arcSize = new System.Windows.Size(1, 1);

				if (!wholePie)
				{
					var p1 = center + arcVector;
					var p2 = center + endVector;

					ctx.BeginFigure(p1, false, false);
					// The large-arc flag is needed past half a turn, e.g. 0.75, or the shorter arc
					// would be drawn.
					ctx.ArcTo(p2, arcSize, 0, angle > Math.PI, SweepDirection.Clockwise, true, false);
				}
				else
				{
					var p1 = center + arcVector;
					var p2 = center - arcVector;

					ctx.BeginFigure(p1, false, false);
					ctx.ArcTo(p2, arcSize, 0, false, SweepDirection.Clockwise, true, false);
					ctx.ArcTo(p1, arcSize, 0, false, SweepDirection.Clockwise, true, false);
				}
			}
			// Freezing makes the geometry read-only, which lets it be used from threads other than
			// the one that made it.
			geometry.Freeze();

			return geometry;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
