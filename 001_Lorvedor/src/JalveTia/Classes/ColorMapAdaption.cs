using System;
using System.Collections.Generic;
using System.Linq;
using JalveTia.Classes;
using ZalneDex;


namespace JalveTia.Classes;

/// <summary>
/// Works out the colour-map min and max from the channels fed to it. All state is guarded by a lock
/// on ticks_, and mins_, maxs_ and ticks_ are always enqueued and dequeued together.
/// </summary>
public class ColorMapAdaption {
  Roi roi_;
  bool changesMade_=false;

  public ColorMapAdaption() {
    mode_=ColorMapAdaptionMode.Smooth; // default
    min=Double.NaN;
    max=Double.NaN;
    windowLengthSmoothSeconds_=5;
  }

  ColorMapAdaptionMode mode_;
  public ColorMapAdaptionMode mode { 
    // ticks_ serves as the lock object, so it must never be reassigned.
    get { lock(ticks_) return mode_; } 
    set {
      lock(ticks_)
        if(value==ColorMapAdaptionMode.Once) {
          // Once computes min and max a single time from the current channel in Auto mode, then
          // stays in Manual so later feeds leave them unchanged.
          if(channel_==null) { return; } // nothing to do
          // set mode to auto, so we trigger calculation of initial minimum and maximum 
          mode_=ColorMapAdaptionMode.Auto; reset(channel_);
          mode_=ColorMapAdaptionMode.Manual;
        } else if(value==ColorMapAdaptionMode.OnceRoi) {
          if(channel_==null) { return; } // nothing to do
          // first set mode to manual to avoid recalculations
          mode=ColorMapAdaptionMode.Manual; reset(channel_);
          var roiChannel=channel_.cutToRoi(roi_);
          min=roiChannel.minD; max=roiChannel.maxD;
          changesMade_=true;
        } else {
          mode_=value; reset(channel_);
        }
    } 
  }
  double windowLengthSmoothSeconds_;
  ///<summary>min, max range smoothing window length in seconds</summary>
  public double windowLengthSmoothSeconds { get { return windowLengthSmoothSeconds_; } set { windowLengthSmoothSeconds_=Math.Max(0.1, value); } }
  Queue<double> mins_=new();
  Queue<double> maxs_=new();
  Queue<long> ticks_=new();

  DateTime timeMinMaxCalculationDue_=DateTime.Now;

  double min_;
  ///<summary>The range's minimum value</summary>
  /// Setting a new, different value for min or max will raise a change, so no need to call this.feed().
  public double min { 
    get { lock(ticks_) return min_; } 
    // The |= keeps any change that is still pending. Because NaN != NaN, setting NaN always flags
    // a change.
    set { lock(ticks_) { changesMade_|=min_!=value; min_=value; } } 
  }
  double max_;
  ///<summary>The range's maximum value</summary>
  /// Setting a new, different value for min or max will raise a change, so no need to call this.feed().
  public double max { 
    get { lock(ticks_) return max_; } 
    set { lock(ticks_) { changesMade_|=max_!=value; max_=value; } } 
  }

  ///<summary>Returns true if changes were made, false if not, and this function resets the value to false again</summary>
  public bool changed {
    // Reading this clears the flag. In Smooth mode a recalculation that is due also counts as a
    // change.
    get { lock(ticks_) { var result=changesMade_ || (DateTime.Now>timeMinMaxCalculationDue_ && mode_==ColorMapAdaptionMode.Smooth && ticks_.Count>0); changesMade_=false; return result; } }
  }


  Channel channel_;

  ///<summary>This function removes all the old values, and makes mins_, maxs_ and ticks_ empty. 
  ///If 'channel' is null, min_ and max_ are reset to NaN
  ///If 'channel' is not null, a call to feed() is made, to make adaption start from now on</summary>
  public void reset(Channel channel) {
    // Colour channels are ignored and the current state is kept.
    if(channel!=null && channel.id==C.ChannelId.Color) { return; }
    lock(ticks_) {
      changesMade_|=ticks_.Count!=0;
      mins_.Clear(); maxs_.Clear(); ticks_.Clear();
      if(channel==null) {
        min_=Double.NaN; max_=Double.NaN;
        channel_=null;
      } else {
        channel_=channel;
        feed();
      }
    }
  }

  public void setRoi(Roi roi) => roi_=roi;

  public void calcMinMax(out double min, out double max) {
    if(channel_==null) { min=Double.NaN; max=Double.NaN; return; }
    lock(ticks_) {
      if(DateTime.Now>timeMinMaxCalculationDue_ && mode_==ColorMapAdaptionMode.Smooth) {
        if(ticks_.Count>1) {
          // In Smooth mode min and max are recalculated at most about three times per second
          // (every 333 ms).
          timeMinMaxCalculationDue_=DateTime.Now.Add(TimeSpan.FromMilliseconds(1000.0/3.0));
          min_=mins_.Average();
          max_=maxs_.Average();
          // This converts seconds to ticks. For example, 5 s gives 5 * 1000 * 10000 = 50,000,000
          // ticks.
          long oldest=DateTime.Now.Ticks-(long)(windowLengthSmoothSeconds_*1000.0*10000.0);
          // At least one sample is always kept. The averages above are taken before old samples
          // are dropped, so pruning only affects the next calculation.
          while(ticks_.Count>1 && ticks_.Peek()<oldest) {
            mins_.Dequeue(); maxs_.Dequeue(); ticks_.Dequeue();
            changesMade_=true;
          }
        } else if(ticks_.Count>0) {
          // With a single sample, that sample becomes min and max directly and the queues are
          // emptied.
          min_=mins_.Dequeue(); max_=maxs_.Dequeue(); ticks_.Dequeue();
          changesMade_=true;
        }
      }
      min=min_;
      max=max_;
    }
  }

  ///<summary>Feeding a new data set 'channel' to the color map adaption class. It updates, according to the defined strategies, the min and max properties, which can be accessed thereafter</summary>
  public void feed(Channel channel) {
    if(channel!=null && channel.id==C.ChannelId.Color) { return; }
    lock(ticks_) {
      channel_=channel;
      feed();
    }
  }
  private void feed() {
    lock(ticks_) {
      if(mode_==ColorMapAdaptionMode.Auto) {
        min=channel_.minD;
        max=channel_.maxD;
        return;
      }
      if(mode_==ColorMapAdaptionMode.Smooth) {
        var theMin=channel_.minD;
        var theMax=channel_.maxD;
        // Frames whose min or max is NaN are skipped so they cannot turn the averages into NaN.
        if(!Double.IsNaN(theMin) && !Double.IsNaN(theMax)) {
          var t=DateTime.Now.Ticks;
          mins_.Enqueue(theMin);
          maxs_.Enqueue(theMax);
          ticks_.Enqueue(t);
        }
        return;
      }
    }
  }
}
