using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ZalneDex
{
  /// <summary>
  /// Joins the bound values with the separator, e.g. a window title from title and instance id.
  /// Values that are missing or empty are left out.
  /// </summary>
  public class StringConcatConverter : IMultiValueConverter
  {
    private readonly string separator_;

    public StringConcatConverter(string separator)
    {
      separator_ = separator;
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      return string.Join(separator_, values
        .Where(v => v != null && v != DependencyProperty.UnsetValue)
        .Select(v => System.Convert.ToString(v, culture))
        .Where(s => !string.IsNullOrEmpty(s)));
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
