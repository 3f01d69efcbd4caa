using System.Collections.Generic;

namespace ZalneDex
{
  /// <summary>
  /// Keeps the newest log lines, up to the number given; older lines drop out. Safe to use from
  /// several threads.
  /// </summary>
  public class LogLinesHolder
  {
    private readonly int maxLines_;
    private readonly Queue<string> lines_ = new Queue<string>();
    private bool changed_;

    public LogLinesHolder(int lines)
    {
      maxLines_ = lines;
    }

    public void addLine(string line)
    {
      lock (lines_)
      {
        lines_.Enqueue(line ?? "");
        while (lines_.Count > maxLines_)
          lines_.Dequeue();
        changed_ = true;
      }
    }

    /// <summary>
    /// All lines, oldest first, one per line.
    /// </summary>
    public string getText()
    {
      lock (lines_)
        return string.Join(Utils.nl, lines_);
    }

    public void clear()
    {
      lock (lines_)
      {
        lines_.Clear();
        changed_ = true;
      }
    }

    /// <summary>
    /// True when lines were added or cleared since this was last read; reading resets it to false.
    /// </summary>
    public bool changed
    {
      get
      {
        lock (lines_)
        {
          bool changed = changed_;
          changed_ = false;
          return changed;
        }
      }
    }
  }
}
