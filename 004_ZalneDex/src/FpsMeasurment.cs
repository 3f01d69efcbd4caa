using System.Collections.Generic;

namespace ZalneDex
{
  /// <summary>
  /// Frame rate over a sliding window: feed the duration of each frame; the oldest durations drop
  /// out once the newer ones cover the window. Safe to use from several threads.
  /// </summary>
  public class FpsMeasurment
  {
    private readonly double windowSeconds_;
    private readonly Queue<double> secondsPerFrame_ = new Queue<double>();
    private double sumSeconds_;

    public FpsMeasurment(double windowSeconds)
    {
      windowSeconds_ = windowSeconds;
    }

    public void feed(double secondsPerFrame)
    {
      lock (secondsPerFrame_)
      {
        secondsPerFrame_.Enqueue(secondsPerFrame);
        sumSeconds_ += secondsPerFrame;
        while (secondsPerFrame_.Count > 1 && sumSeconds_ - secondsPerFrame_.Peek() >= windowSeconds_)
          sumSeconds_ -= secondsPerFrame_.Dequeue();
      }
    }

    public void clear()
    {
      lock (secondsPerFrame_)
      {
        secondsPerFrame_.Clear();
        sumSeconds_ = 0;
      }
    }

    /// <summary>
    /// Frames per second in the window; 0 before any frame was fed.
    /// </summary>
    public double getFps()
    {
      lock (secondsPerFrame_)
        return secondsPerFrame_.Count == 0 || sumSeconds_ <= 0 ? 0 : secondsPerFrame_.Count / sumSeconds_;
    }

    /// <summary>
    /// The frame rate with one decimal, e.g. "29.9".
    /// </summary>
    public string getFpsString()
    {
      return getFps().ToString("0.0");
    }
  }
}
