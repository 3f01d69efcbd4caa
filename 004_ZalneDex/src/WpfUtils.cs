using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalneDex
{
  public static class WpfUtils
  {
    /// <summary>
    /// A menu item; click may be null, e.g. for an item that only holds a submenu.
    /// </summary>
    public static MenuItem newMenuItem(string header, double height, object tag, RoutedEventHandler click)
    {
      var item = new MenuItem
      {
        Header = header,
        Height = height,
        Tag = tag
      };
      if (click != null)
        item.Click += click;
      return item;
    }

    public static Label newLabel(string content, double padding)
    {
      return new Label
      {
        Content = content,
        Padding = new Thickness(padding)
      };
    }

    /// <summary>
    /// True when the mouse is within the element's bounds, edges included.
    /// </summary>
    public static bool isInside(this FrameworkElement element, MouseEventArgs e)
    {
      Point pos = e.GetPosition(element);
      return pos.X >= 0 && pos.Y >= 0 && pos.X <= element.ActualWidth && pos.Y <= element.ActualHeight;
    }
  }
}
