using ZalneDex;
using System;
using System.Diagnostics;
using System.Windows;


namespace Lorvedor.PluginHosts {

  public class App: Application {
    protected override void OnStartup(StartupEventArgs e) {
      base.OnStartup(e);
    }

    [Conditional("DEBUG")]
    private void setup() {
      // Get control over binding failures
      PresentationTraceSources.Refresh();
      PresentationTraceSources.DataBindingSource.Listeners.Add(new ConsoleTraceListener());
      PresentationTraceSources.DataBindingSource.Listeners.Add(new DebugTraceListener());
      PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
    }

    //  App.xaml does not exist, because of the Main()-method, which only need to exist inside this class, when compiled with the WPF build task
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
      this.StartupUri = new System.Uri("CyveTro.xaml", System.UriKind.Relative);
    }

    /// <summary>
    /// Entry for CyveTro.
    /// </summary>
    [STAThread()]
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public static void Main() {
      Lorvedor.PluginHosts.App app = new Lorvedor.PluginHosts.App();
      app.InitializeComponent();
      app.Run();
    }
  }


  public class DebugTraceListener: TraceListener {
    public override void Write(string message) {
    }

    public override void WriteLine(string message) {
      if (message.StartsWith("Cannot get 'Item[]' value (type 'ValidationError') from '(Validation.Errors)'")) {
        return;
      }

      if (message.StartsWith("Cannot find source for binding with reference 'RelativeSource FindAncestor, AncestorType='System.Windows.Controls.ItemsControl', AncestorLevel='1''.")) {
        return;
      }

      Debugger.Break();
    }
  }
}
