using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace VideoDownloader;

/// <summary>
/// Shows an enum value as its Description text, or as its name where it has none.
/// </summary>
public class EnumDescriptionConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		string name = value?.ToString();
		var description = name == null ? null : value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>();
		return description?.Description ?? name;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
