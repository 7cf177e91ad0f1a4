namespace Brimeto.Empower.Hub.ValueConverters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	/// <summary>
	/// Base of the one-way converters: they override Convert; converting back is not supported.
	/// </summary>
	public abstract class BaseValueConverter : IValueConverter
	{
		public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException(GetType().Name + " converts one way only.");
		}
	}
}
