/*
 * Registers four attached dependency properties owned by UIExt: a corner radius and three
 * SolidColorBrush values. Each has the static Set and Get pair that WPF looks up when XAML sets
 * the attached property.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace AlvaNex.Class
{
	/// <summary>
	/// UI extension methods for [FrameworkElement, DependencyProperties...]
	/// </summary>
	internal class UIExt
	{
		#region RADIUS
		/// <summary>
		/// Unset elements read a zero CornerRadius.
		/// </summary>
		public static readonly DependencyProperty RadiusProperty = DependencyProperty.RegisterAttached(
			name: "Radius",
			propertyType: typeof(CornerRadius),
			ownerType: typeof(UIExt),
			defaultMetadata: new PropertyMetadata(new CornerRadius()));

		public static void SetRadius(UIElement element, string value)
		{
			element.SetValue(RadiusProperty, new CornerRadius(Convert.ToDouble(value)));
		}

		public static CornerRadius GetRadius(UIElement element)
		{
			return (CornerRadius) element.GetValue(RadiusProperty);
		}
		#endregion

		#region HOVER BRUSH
		/// <summary>
		/// Like the press and text brushes, this defaults to null, so Get returns null on an
		/// element that never set it.
		/// </summary>
		public static readonly DependencyProperty HoverBrushProperty = DependencyProperty.RegisterAttached(
			name: "HoverBrush",
			propertyType: typeof(SolidColorBrush),
			ownerType: typeof(UIExt),
			defaultMetadata: new PropertyMetadata(null));

		public static void SetHoverBrush(UIElement element, SolidColorBrush value)
		{
			element.SetValue(HoverBrushProperty, value);
		}

		public static SolidColorBrush GetHoverBrush(UIElement element)
		{
			return element.GetValue(HoverBrushProperty) as SolidColorBrush;
		}
		#endregion

		#region PRESS BRUSH
		public static readonly DependencyProperty PressBrushProperty = DependencyProperty.RegisterAttached(
			name: "PressBrush",
			propertyType: typeof(SolidColorBrush),
			ownerType: typeof(UIExt),
			defaultMetadata: new PropertyMetadata(null));

		public static void SetPressBrush(UIElement element, SolidColorBrush value)
		{
			element.SetValue(PressBrushProperty, value);
		}

		public static SolidColorBrush GetPressBrush(UIElement element)
		{
			return element.GetValue(PressBrushProperty) as SolidColorBrush;
		}
		#endregion

		#region TEXT COLOR
		public static readonly DependencyProperty TextColorProperty = DependencyProperty.RegisterAttached(
			name: "TextColor",
			propertyType: typeof(SolidColorBrush),
			ownerType: typeof(UIExt),
			defaultMetadata: new PropertyMetadata(null));

		public static void SetTextColor(UIElement element, SolidColorBrush value)
		{
			element.SetValue(TextColorProperty, value);
		}

		public static SolidColorBrush GetTextColor(UIElement element)
		{
			return element.GetValue(TextColorProperty) as SolidColorBrush;
		}
		#endregion
	}
}
