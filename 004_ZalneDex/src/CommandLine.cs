using System;
using System.Diagnostics;

namespace ZalneDex
{
  public static class CommandLine
  {
    /// <summary>
    /// Runs the command through cmd.exe without a window. With wait, it waits up to timeoutSeconds
    /// and throws when the command does not end in time or ends with an exit code other than 0.
    /// </summary>
    public static void Execute(string command, bool wait, int timeoutSeconds)
    {
      var startInfo = new ProcessStartInfo("cmd.exe", "/c " + command)
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardOutput = wait,
        RedirectStandardError = wait
      };
      using (Process process = Process.Start(startInfo))
      {
        if (!wait)
          return;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(timeoutSeconds * 1000))
        {
          try
          {
            process.Kill();
          }
          catch
          {
            // it may have ended meanwhile
          }
          throw new TimeoutException("Command did not finish within " + timeoutSeconds + " s: " + command);
        }
        if (process.ExitCode != 0)
          throw new Exception("Command failed with exit code " + process.ExitCode + ": " + command + Utils.nl + error.Result + output.Result);
      }
    }
  }
}
