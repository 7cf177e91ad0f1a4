/*
 * WPF value converters that turn a bool or a module state into alignment, enabled state or
 * visibility for bindings. Only Convert is overridden here, so each mapping runs from the source
 * to the view. A null value gets a fixed default in each converter that checks for it.
 */
namespace Brimeto.Empower.Hub.ValueConverters
{
	using System;
	using System.Globalization;
	using System.Windows;

	public class ModuleNameAlignmentConverter : BaseValueConverter
	{
		#region Overriden methods

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// True centres the module name; false left-aligns it.
			return (bool)value ? HorizontalAlignment.Center : HorizontalAlignment.Left;
		}

		#endregion
	}

	public class FirmwareButtonEnabledStateConverter : BaseValueConverter
	{
		#region Overriden methods

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null state leaves the button disabled.
			if (value == null)
			{
				return false;
			}
			// Only Enabled and Idle enable the button; every other ModuleState value disables it.
			return (Util.ModuleState)value == Util.ModuleState.Enabled || (Util.ModuleState)value == Util.ModuleState.Idle;
		}

		#endregion
	}

	public class BooleanToVisibilityConverter : BaseValueConverter
	{
		#region Overriden methods

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Hidden rather than Collapsed, so a hidden element still takes up layout space; null
			// also maps to Hidden.
			Visibility visibility = Visibility.Hidden;

			if (value == null)
			{
				return visibility;
			}

			visibility = (bool)value ? Visibility.Visible : Visibility.Hidden;

			return visibility;
		}

		#endregion
	}

	public class InverseBooleanToVisibilityConverter : BaseValueConverter
	{
		#region Overriden methods

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null maps to Visible here, so a missing value shows the element, while true hides it
			// and keeps its space.
			Visibility visibility = Visibility.Visible;

			if (value == null)
			{
				return visibility;
			}

			visibility = !(bool)value ? Visibility.Visible : Visibility.Hidden;

			return visibility;
		}

		#endregion
	}

	public class BooleanToCollapsedVisibilityConverter : BaseValueConverter
	{
		#region Overriden methods

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Both false and null collapse the element, so it takes up no layout space.
			Visibility visibility = Visibility.Collapsed;

			if (value == null)
			{
				return visibility;
			}

			if ((bool)value)
			{
				visibility = Visibility.Visible;
			}

			return visibility;
		}

		#endregion
	}

	public class InverseCollapsedVisibilityConverter : BaseValueConverter
	{
		#region Overriden methods

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null collapses the element just as true does, so only an explicit false shows it.
			Visibility visibility = Visibility.Collapsed;

			if (value == null)
			{
				return visibility;
			}

			if (!(bool)value)
			{
				visibility = Visibility.Visible;
			}

			return visibility;
		}

		#endregion
	}
}
