using System;

using static JalveTia.StaticClasses.Pix;
using ZalneDex;


namespace JalveTia.Classes;

///<summary>MinMaxRange class, associated so a specific pixel type. It doesn't know its pixel type, so you have to specify it when you assign a value, by a cast.
///For example;
///MinMaxRange mmr = MinMaxRange.fullRange<UInt16>();
public abstract class MinMaxRange {
  ///<summary>Returns the max-min difference as a double</summary>
  public abstract double amplitude {get;}
  ///<summary>Returns a new MinMaxRange object, converted to the give type</summary>
  public abstract MinMaxRange<T> convert<T>() where T:struct;
  ///<summary>Returns the type used for the pixels</summary>
  public abstract System.Type pxType {get;}
  ///<summary>Returns the minimum value of this range for pixel type TPix having been casted to type T</summary>
  public abstract T getMin<T>() where T:struct;
  ///<summary>Returns the maximum value of this range for pixel type TPix having been casted to type T</summary>
  public abstract T getMax<T>() where T:struct;
  ///<summary>Creates the MinMaxRange for the full range for pixel type TPix</summary>
  public static MinMaxRange<T> fullRange<T>() where T:struct => new(minValue<T>(), maxValue<T>());
  ///<summary>Creates the MinMaxRange for the full range from +1 for pixel type TPix</summary>
  public static MinMaxRange<T> fullRangeExceptMin<T>() where T:struct => new(minValuePlusOne<T>(), maxValue<T>());

  /// <summary>
  /// Only these eight pixel types are handled and any other type throws. The range leaves out the
  /// type's minimum, so UInt16 gives 1..65535.
  /// </summary>
  public static MinMaxRange fullRangeExceptMin(Type type) {
    if(type==typeof(UInt16)) { return new MinMaxRange<UInt16>(minValuePlusOne<UInt16>(), maxValue<UInt16>()); }
    if(type==typeof( Int16)) { return new MinMaxRange<Int16> (minValuePlusOne<Int16>(),  maxValue<Int16>()); }
    if(type==typeof( Byte))  { return new MinMaxRange<Byte>  (minValuePlusOne<Byte>(),   maxValue<Byte>()); }
    if(type==typeof( Int32)) { return new MinMaxRange<Int32> (minValuePlusOne<Int32>(),  maxValue<Int32>()); }
    if(type==typeof( Single)) { return new MinMaxRange<Single>(minValuePlusOne<Single>(), maxValue<Single>()); }
    if(type==typeof( Double)) { return new MinMaxRange<Double>(minValuePlusOne<Double>(), maxValue<Double>()); }
    if(type==typeof( SByte)) { return new MinMaxRange<SByte>(minValuePlusOne<SByte>(), maxValue<SByte>()); }
    if(type==typeof( UInt32)) { return new MinMaxRange<UInt32>(minValuePlusOne<UInt32>(), maxValue<UInt32>()); }
    else throw new NotSupportedException("MinMaxRange: fullRangeExceptMin! "+type);

  }

  ///<summary>Converts a range of input values of type double to the Type given</summary>
  public static MinMaxRange create(Type type, double min, double max) {
    // This uses the same eight-type list as fullRangeExceptMin and convertTo, so a new pixel type
    // has to be added in all three places.
    if(type==typeof(UInt16)) { return new MinMaxRange<UInt16>(convert<Double,UInt16>(min), convert<Double,UInt16>(max)); }
    if(type==typeof( Int16)) { return new MinMaxRange<Int16> (convert<Double,Int16>(min), convert<Double,Int16>(max)); }
    if(type==typeof( Byte))  { return new MinMaxRange<Byte>  (convert<Double,Byte>(min), convert<Double,Byte>(max)); }
    if(type==typeof( Int32)) { return new MinMaxRange<Int32> (convert<Double,Int32>(min), convert<Double,Int32>(max)); }
    if(type==typeof( Single)) { return new MinMaxRange<Single>(convert<Double,Single>(min), convert<Double,Single>(max)); }
    if(type==typeof( Double)) { return new MinMaxRange<Double>(convert<Double,Double>(min), convert<Double,Double>(max)); }
    if(type==typeof( SByte)) { return new MinMaxRange<SByte>(convert<Double,SByte>(min), convert<Double,SByte>(max)); }
    if(type==typeof( UInt32)) { return new MinMaxRange<UInt32>(convert<Double,UInt32>(min), convert<Double,UInt32>(max)); }
    else throw new NotSupportedException("MinMaxRange: create! "+type);
  }

  ///<summary>Scales a value of generic type 'T' that is within a MinMaxRange, to a new MinMaxRange of generic type 'V'<summary>
  public static V scaleTo<T,V>(T value, MinMaxRange<T> inputRange, MinMaxRange<V> outputRange) where T:struct where V:struct
    => outputRange.denormalize(inputRange.normalize(value));
}



///<summary>Generic MinMaxRange class that is associated with its pixel type. For example;
///MinMaxRange<UInt16> mml = new (UInt16.MinValue, UInt16.MaxValue);</summary>
public partial class MinMaxRange<TPix>: MinMaxRange where TPix:struct {

  ///<summary>Returns the max-min difference as a double</summary>
  private double amplitude_=double.NaN;

  /// <summary>
  /// Both bounds are readonly, so a range never changes after it is built, and derived values such
  /// as the cached amplitude never go stale.
  /// </summary>
  public readonly TPix min;
  public readonly TPix max;

  ///<summary>Creates the MinMaxRange for the full range for pixel type TPix</summary>
  public static MinMaxRange<TPix> fullRange() => new(minValue<TPix>(), maxValue<TPix>());

  /// <summary>
  /// Bounds given in reverse order are swapped, so min &lt;= max always holds. For example, (10, 3)
  /// becomes min 3, max 10.
  /// </summary>
  public MinMaxRange(TPix min, TPix max) {
    if(compare(min, max)<=0) {
      this.min=min;
      this.max=max;
     } else {
      this.min=max;
      this.max=min;
     }
  }

  ///<summary>Returns the type used for the pixels</summary>
  public override Type pxType => typeof(TPix);
  ///<summary>Returns the minimum value of this range for pixel type TPix having been casted to type T</summary>
  public override T getMin<T>() => convert<TPix, T>(min);
  ///<summary>Returns the maximum value of this range for pixel type TPix having been casted to type T</summary>
  public override T getMax<T>() => convert<TPix, T>(max);


  ///<summary>Returns the max-min difference as a double</summary>
  public override double amplitude {
    get {
      // NaN marks the amplitude as not yet computed. It is computed on first use and then reused.
      if(Double.IsNaN(amplitude_)) { amplitude_=calcAmp(); }
      return amplitude_;
    }
  }

  ///<summary>Computes the max-min difference as a double</summary>
  public double calcAmp() => convert<TPix,double>(max)-convert<TPix,double>(min);

  ///<summary>Returns true if value lies within min and max, both included</summary>
  public bool spans(TPix value) => compare(min, value)<=0 && compare(value, max)<=0;

  ///<summary>Maps a value of this range to 0..1, min giving 0 and max giving 1</summary>
  public double normalize(TPix value) => (convert<TPix,double>(value)-convert<TPix,double>(min))/amplitude;

  ///<summary>Maps 0..1 back to a value of this range, the inverse of normalize</summary>
  public TPix denormalize(double value) => convert<double,TPix>(convert<TPix,double>(min)+value*amplitude);

  ///<summary>Returns a new MinMaxRange object, converted to the given type</summary>
  public override MinMaxRange<T> convert<T>() => new(min:convert<TPix,T>(min), max:convert<TPix,T>(max));

  ///<summary>Returns a new MinMaxRange object, converted to the value of the type parameter 'T'</summary>
  ///<remarks>This is equal to MinMaxRange<TPix>.convert<T>, but with 'T' as runtime value of a System.Type variable  instead of a type parameter</remarks>
  public MinMaxRange convertTo(Type type) {
    // Only these eight types are supported and any other type throws NotSupportedException.
    if(type==typeof(UInt16)) { return convert<UInt16>(); }
    if(type==typeof(Int16)) { return convert<Int16>();   }
    if(type==typeof(Byte)) { return convert<Byte>();     }
    if(type==typeof(Int32)) { return convert<Int32>();   }
    if(type==typeof(Single)) { return convert<Single>(); }
    if(type==typeof(Double)) { return convert<Double>(); }
    if(type==typeof(SByte)) { return convert<SByte>();   }
    if(type==typeof(UInt32)) { return convert<UInt32>(); }

    throw new NotSupportedException("MinMaxRange<>: convertTo! "+type);
  }
}
