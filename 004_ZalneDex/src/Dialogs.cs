using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalneDex
{
  /// <summary>
  /// Asks for one line of text. ask returns the text, or null when the user cancels.
  /// </summary>
  public class InputStringDialog : Window
  {
    private readonly TextBox textBox_;

    public InputStringDialog(string prompt, string defaultText)
    {
      textBox_ = new TextBox { Text = defaultText ?? "", Margin = new Thickness(0, 6, 0, 0) };
      DialogLayout.build(this, prompt, textBox_);
      Loaded += (sender, e) =>
      {
        textBox_.Focus();
        textBox_.SelectAll();
      };
    }

    public static string ask(string prompt, string defaultText)
    {
      return DialogLayout.onUiThread(() =>
      {
        var dialog = new InputStringDialog(prompt, defaultText);
        return dialog.ShowDialog() == true ? dialog.textBox_.Text : null;
      });
    }
  }

  /// <summary>
  /// Lets the user pick one of the given strings. ask returns it, or null when the user cancels or
  /// picks nothing.
  /// </summary>
  public class SelectStringDialog : Window
  {
    private readonly ListBox listBox_;

    public SelectStringDialog(string prompt, IEnumerable<string> choices)
    {
      listBox_ = new ListBox { ItemsSource = choices, MaxHeight = 300, Margin = new Thickness(0, 6, 0, 0) };
      listBox_.MouseDoubleClick += (sender, e) =>
      {
        if (listBox_.SelectedItem != null)
          DialogResult = true;
      };
      DialogLayout.build(this, prompt, listBox_);
      Loaded += (sender, e) =>
      {
        listBox_.SelectedIndex = 0;
        listBox_.Focus();
      };
    }

    public static string ask(string prompt, IEnumerable<string> choices)
    {
      return DialogLayout.onUiThread(() =>
      {
        var dialog = new SelectStringDialog(prompt, choices);
        return dialog.ShowDialog() == true ? (string)dialog.listBox_.SelectedItem : null;
      });
    }
  }

  /// <summary>
  /// A window that shows a text, read-only and selectable for copying.
  /// </summary>
  public class TextWindow : Window
  {
    private readonly TextBox textBox_;

    public TextWindow(string title, string text)
    {
      textBox_ = new TextBox
      {
        IsReadOnly = true,
        FontFamily = new FontFamily("Consolas"),
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
      };
      Content = textBox_;
      Width = 600;
      Height = 500;
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
      set(title, text);
    }

    public void set(string title, string text)
    {
      Title = title;
      textBox_.Text = text;
    }
  }

  internal static class DialogLayout
  {
    /// <summary>
    /// Prompt on top, the input below it, OK and Cancel at the bottom right.
    /// </summary>
    public static void build(Window window, string prompt, FrameworkElement input)
    {
      var ok = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(0, 0, 6, 0) };
      ok.Click += (sender, e) => window.DialogResult = true;
      var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 75 };
      var buttons = new StackPanel
      {
        Orientation = Orientation.Horizontal,
        HorizontalAlignment = HorizontalAlignment.Right,
        Margin = new Thickness(0, 10, 0, 0)
      };
      buttons.Children.Add(ok);
      buttons.Children.Add(cancel);

      var panel = new StackPanel { Margin = new Thickness(10) };
      panel.Children.Add(new TextBlock { Text = prompt, TextWrapping = TextWrapping.Wrap });
      panel.Children.Add(input);
      panel.Children.Add(buttons);

      window.Content = panel;
      window.Width = 420;
      window.SizeToContent = SizeToContent.Height;
      window.ResizeMode = ResizeMode.NoResize;
      window.ShowInTaskbar = false;
      Window owner = Application.Current?.MainWindow;
      if (owner != null && owner != window && owner.IsVisible)
      {
        window.Owner = owner;
        window.Title = owner.Title;
        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      }
      else
        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    /// <summary>
    /// Windows only work on the UI thread, so calls from other threads are passed to it.
    /// </summary>
    public static T onUiThread<T>(Func<T> func)
    {
      var dispatcher = Application.Current?.Dispatcher;
      if (dispatcher != null && !dispatcher.CheckAccess())
        return dispatcher.Invoke(func);
      return func();
    }
  }
}
