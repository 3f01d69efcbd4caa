/*
 * Holds each setting in two forms, a stored source value and an editable target value, and keeps
 * them in step with an error text. Setting<Source, Target> converts between the two forms through
 * optional delegates. Source changes go source to target with no validation. Target changes are
 * validated, then converted back to a source, or replaced by the default source if validation
 * fails. Both paths end in setFinally, which updates each field only when it differs and raises
 * the matching callback. The subclasses add string blanking, numeric ranges, text forms with an
 * empty representation, enum mapping, and lists parsed from multi-line text.
 */
using ZalneDex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Runtime;
using System.Resources;
using System.IO;

namespace Lorvedor.Settings
{
    /// <summary>
    /// Empty marker attribute with no members; no code here reads it.
    /// </summary>
    public class Validated : Attribute
    {
    }

    /// <summary>
    /// Keeps three pieces of state per setting: the source value, the target value and the current
    /// error text. Callbacks are raised only for the pieces that actually changed.
    /// </summary>
    public abstract class Setting<Source, Target> : ISetting
    {
        // hooked in Settings.collectProperties
        protected ISettingsCallbacks callbacks_;
        /// <summary>
        /// Used by setDefaultValue, and stored as the source whenever a target value fails
        /// validation or conversion.
        /// </summary>
        protected Source sourceValDefault_;
        protected string error_;
        protected Target tValue_;
        protected Source sValue_;
        protected Func<Target, string> validation_;//return null if there is no validation error
        /// <summary>
        /// When either converter is null, the value is cast through object instead, so Source and
        /// Target must then be the same type or the cast throws InvalidCastException.
        /// </summary>
        protected Func<Source, Target> sourcetoTarget_;//database value -> UI value
        protected Func<Target, Source> targetToSource_;//UI value -> database value

        // the key changes are raised under: the property's name, set with the callbacks in Settings.collectProperties
        public string key { get; set; }
        /// <summary>
        /// While this is false, setSourceIntern applies a value even when it equals the stored
        /// source, so the first load always reaches setFinally.
        /// </summary>
        public Boolean isInitialized { get; set; } = false;
        /// <summary>
        /// An empty error string counts as no error here.
        /// </summary>
        public Boolean hasError { get => !string.IsNullOrEmpty(error); }
        public string error { get => error_; }
        public object sourceValDefaultObj { get => sourceValDefault_; }
        public object sourceValObj { get => sValue_; }
        public object targetValObj { get => tValue_; }
        /// <summary>
        /// Returns a deep copy made by a binary serialize and deserialize round trip. A null target
        /// gives default, and a non-serializable type throws ArgumentException.
        /// </summary>
        public object targetValObjClone { get => clone(tValue_); }
        public Target targetVal { get => tValue_; }
        /// <summary>
        /// The setter passes the stored key, not the caller's member name, so change events use
        /// key.
        /// </summary>
        public Source sourceVal { get => sValue_; set => setSourceIntern(value, key); }

        // name: the field's name, as the callers give it; the key comes from the property
        protected Setting(Source sourceValDefault, Func<Target, string> validation, Func<Source, Target> sourceToTarget, Func<Target, Source> targetToSource, string name = null)
        {
            validation_ = validation;
            sourcetoTarget_ = sourceToTarget;
            targetToSource_ = targetToSource;
            sourceValDefault_ = sourceValDefault;
        }

        public void setCallbacks(ISettingsCallbacks callbacks)
        {
            this.callbacks_ = callbacks;
        }

        public void setValidation(Func<Target, string> validation)
        {
            this.validation_ = validation;
            // Before initialization the new rule is only stored; afterwards the current target is
            // checked again at once, so error follows the new rule.
            if (isInitialized)
            {
                revalidate(key);
            }
        }

        public void setSource(Source sValue, [CallerMemberName]string key = null)
        {
            // Capitalizes the caller's member name, so a call from "port" reports under "Port". A
            // null key throws on key[0], and an empty one is out of range.
            setSourceIntern(sValue, char.ToUpper(key[0]) + key.Substring(1));
        }

        public void setTarget(Target tValue, bool revalidate)
        {
            // Uses the stored key instead of the caller's member name.
            setTarget(tValue, key, revalidate);
        }

        public virtual void setTarget(Target tValue, [CallerMemberName]string key = null, bool revalidate = false)
        {
            // revalidate forces the check even when the value is unchanged, which is how
            // revalidate() recomputes the error after a rule changes.
            if (revalidate || !Equals(tValue, tValue_))
            {
                // When targetToSource_ is null, the else branch stores the target itself cast to
                // Source.
                var error = validation_?.Invoke(tValue);
                if (error != null)
                {
                    // On failure the target keeps the rejected input so the UI still shows it,
                    // while the source falls back to the default. For example, rejected "abc"
                    // leaves tValue_ "abc", sValue_ the default, and error set.
                    setFinally(key, tValue, sourceValDefault_, error);
                    return;
                }
                else
                    setFinally(key, tValue, targetToSource_ == null ? (Source)(object)tValue : targetToSource_(tValue), null);
            }
        }

        public void setDefaultValue(string key)
        {
            // Goes through setSourceIntern, so restoring a default that is already stored raises
            // nothing once initialized.
            setSourceIntern(sourceValDefault_, key);
        }

        public void changeDefaultValue(Source sourceValDefault)
        {
            // Only replaces the fallback; the current source and target values are left as they
            // are.
            sourceValDefault_ = sourceValDefault;
        }

        protected virtual void setSourceIntern(Source sValue, string key)
        {
            if (!isInitialized || !Equals(sValue, this.sValue_))
            {
                // Source changes skip validation_, so error is always cleared on this path.
                setFinally(key, sourcetoTarget_ == null ? (Target)(object)sValue : sourcetoTarget_(sValue), sValue, null);
            }
        }

        /// <summary>
        /// Updates happen in this order: source, then target, then error. When raiseSettingChanged
        /// fires, tValue_ and error_ still hold their old values.
        /// </summary>
        protected void setFinally(string key, Target tValue, Source sValue, string error)
        {
            if (!Equals(this.sValue_, sValue))
            {
                this.sValue_ = sValue;
                callbacks_?.raiseSettingChanged(key, sValue_);
            }
            if (!Equals(this.tValue_, tValue))
            {
                this.tValue_ = tValue;
                callbacks_?.raisePropertyChanged(key);
            }
            // String comparison by value, so a change from null to "" still counts and raises an
            // event.
            if (error != this.error_)
            {
                this.error_ = error;
                callbacks_?.raiseErrorsChanged(key);
            }
        }

        public void revalidate(string key)
        {
            // Sends the current target back through setTarget with revalidate true, so it is
            // converted and validated again.
            setTarget(tValue_, key, true);
        }

        public void revalidate()
        {
            revalidate(key);
        }

        private static T clone<T>(T source)
        {
            if (ReferenceEquals(source, null))
            {
                return default(T);
            }
            if (!source.GetType().IsSerializable)
                throw new ArgumentException("The type must be serializable.", nameof(source));

            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                // The stream must be rewound, or Deserialize would start reading at its end.
                return (T)formatter.Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// No validation and no converters, so both directions use the identity cast.
    /// </summary>
    public class SettingPlain<T> : Setting<T, T>
    {
        public SettingPlain(T defaultValue, string name = null) : base(defaultValue, null, null, null, name)
        {
        }
    }

    /// <summary>
    /// A blank target is stored as a null source, and a null source is shown as an empty target.
    /// </summary>
    public class SettingStringString : Setting<string, string>
    {
        public SettingStringString(string defaultValue = null,
            Func<string, string> validation = null,
            Func<string, string> sourceToTarget = null,
            Func<string, string> targetToSource = null,
            string name = null)
        : base(defaultValue, validation, sourceToTarget, targetToSource, name)
        {
        }

        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            // Before initialization this always runs, even for an unchanged value.
            if (!isInitialized | revalidate || !Equals(tValue, tValue_))
            {
                if (string.IsNullOrWhiteSpace(tValue))
                {
                    // Blank input skips validation. For example, "  " keeps tValue_ "  ", sets the
                    // source to null and clears the error.
                    setFinally(key, tValue, null, null);
                }
                else
                {
                    base.setTarget(tValue, key, revalidate);
                }
            }
        }

        protected override void setSourceIntern(string sValue, string key)
        {
            if (!isInitialized || !Equals(sValue, this.sValue_))
            {
                if (sValue == null)
                {
                    // A null source is shown as "" rather than passed through the converter.
                    setFinally(key, "", null, null);
                }
                else
                {
                    base.setSourceIntern(sValue, key);
                }
            }
        }
    }

    /// <summary>
    /// Numeric setting whose source and target are the same type, checked against an inclusive
    /// range before the optional validation.
    /// </summary>
    public class SettingNumber<T> : Setting<T, T> where T : IComparable
    {
        readonly T min_;
        readonly T max_;

        public SettingNumber(T defaultValue, T min, T max) : base(defaultValue, null, null, null)
        {
            this.min_ = min;
            this.max_ = max;
        }

        public override void setTarget(T tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if (revalidate || !Equals(tValue, tValue_))
            {
                try
                {
                    // Both bounds are inclusive. With min 1 and max 10, the value 0 fails and 10
                    // passes.
                    if (tValue.CompareTo(min_) < 0 || tValue.CompareTo(max_) > 0)
                    {
                        setFinally(key, tValue, sourceValDefault_, "Please enter a value in the range " + min_ + " - " + max_ + ".");
                        return;
                    }
                    var error = validation_?.Invoke(tValue);
                    if (error != null)
                    {
                        setFinally(key, tValue, sourceValDefault_, error);
                        return;
                    }
                    // The base runs validation_ again and then stores the value itself as the
                    // source through the identity cast.
                    base.setTarget(tValue, key, revalidate);
                }
                catch (Exception ex)
                {
                    // Any exception from CompareTo or from the validation delegate becomes the
                    // error, and the source falls back to the default.
                    setFinally(key, tValue, sourceValDefault_, "Error: " + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Number edited as text. emptyRep stands for a blank field in both directions.
    /// </summary>
    public class SettingNumberString<T> : Setting<T, string> where T : IComparable
    {
        readonly T emptyRep_;
        readonly T min_;
        readonly T max_;

        public SettingNumberString(T defaultValue, T emptyRep, T min, T max, string format = null, string name = null) : base(defaultValue, null, null, null, name)
        {
            this.emptyRep_ = emptyRep;
            this.min_ = min;
            this.max_ = max;
            // With emptyRep -1, a source of -1 shows as "". With format "D3", a source of 5 shows
            // as "005".
            this.sourcetoTarget_ = (sValue) =>
            {
                if (Equals(sValue, emptyRep_))
                    return "";
                return format == null ? sValue.ToString() : ((IFormattable)sValue).ToString(format, null);
            };
            this.targetToSource_ = (tValue) =>
            {
                if (string.IsNullOrWhiteSpace(tValue))
                    return emptyRep_;
                // Convert.ChangeType parses the text and throws if it cannot, which setTarget
                // catches.
                return (T)Convert.ChangeType(tValue, typeof(T));
            };
        }

        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if (revalidate || !Equals(tValue, tValue_))
            {
                if (string.IsNullOrWhiteSpace(tValue))
                {
                    // A blank field stores emptyRep_ as the source and clears the error, without
                    // any range check.
                    setFinally(key, tValue, emptyRep_, null);
                    return;
                }
                try
                {
                    // A parse failure lands in the outer catch. For float, "abc" gives "Input is
                    // not a Float", because Single is renamed to Float.
                    T val = targetToSource_(tValue);
                    try
                    {
                        if (val.CompareTo(min_) < 0 || val.CompareTo(max_) > 0)
                        {
                            setFinally(key, tValue, sourceValDefault_, "Please enter a value in the range " + min_ + " - " + max_ + ".");
                            return;
                        }
                        // The base converts the text again through targetToSource_ and applies
                        // validation_ before storing.
                        base.setTarget(tValue, key, revalidate);
                    }
                    catch (Exception ex)
                    {
                        setFinally(key, tValue, sourceValDefault_, "Error: " + ex.Message);
                    }
                }
                catch
                {
                    setFinally(key, tValue, sourceValDefault_, "Input is not a " + typeof(T).Name.Replace("Single", "Float"));
                }
            }
        }
    }

    /// <summary>
    /// Reference-type value edited as text, with optional special handling for IPAddress.
    /// </summary>
    public class SettingObjectString<T> : Setting<T, string> where T : class
    {
        readonly T emptyRep_;

        public SettingObjectString(T defaultValue = null, T emptyRep = null, string name = null) : base(defaultValue, null, null, null, name)
        {
            this.emptyRep_ = emptyRep;
            sourcetoTarget_ = (sValue) =>
            {
                if (Equals(sValue, emptyRep_))
                    return "";
                return (sValue.ToString());
            };
            targetToSource_ = (tValue) =>
            {
                if (string.IsNullOrWhiteSpace(tValue))
                    return emptyRep_;
                // Convert.ChangeType cannot build an IPAddress from a string, so that type is
                // parsed directly.
                if (typeof(T) == typeof(IPAddress))
                    return (T)(object)System.Net.IPAddress.Parse(tValue);
                return (T)Convert.ChangeType(tValue, typeof(T));
            };
        }

        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            // Checks the text before the base converter runs, so a malformed address becomes an
            // error message instead of an exception from IPAddress.Parse.
            if (typeof(T) == typeof(IPAddress))
            {
                if (string.IsNullOrWhiteSpace(tValue))
                {
                    setFinally(key, tValue, emptyRep_, null);
                    return;
                }
                if (!IPAddress.TryParse(tValue, out IPAddress _))
                {
                    setFinally(key, tValue, sourceValDefault_, "Not a valid IP-address");
                    return;
                }
            }

            base.setTarget(tValue, key, revalidate);
        }
    }

    /// <summary>
    /// Enum edited as text. The converters supplied by the caller win, and the built-in ones are
    /// used only when an argument is null.
    /// </summary>
    public class SettingEnumString<Source> : Setting<Source, string> where Source : Enum
    {
        readonly Source emptyRep_;

        public SettingEnumString(Source defaultValue, Source emptyRep, Func<Source, string> sourceToTarget = null, Func<string, Source> targetToSource = null, string name = null) : base(defaultValue, null, sourceToTarget, targetToSource, name)
        {
            this.emptyRep_ = emptyRep;
            if (sourcetoTarget_ == null)
            {
                sourcetoTarget_ = (sValue) =>
                {
                    if (Equals(sValue, emptyRep_))
                        return "";
                    return sValue.enumToString();
                };
            }
            if (targetToSource_ == null)
            {
                targetToSource_ = (tValue) =>
                {
                    if (string.IsNullOrWhiteSpace(tValue))
                        return emptyRep_;
                    return Utils.stringToEnum<Source>(tValue);
                };
            }
        }
    }

    /// <summary>
    /// The unbox to int succeeds only for enums whose underlying type is int; any other underlying
    /// type throws InvalidCastException.
    /// </summary>
    public class SettingEnumInt<Source> : Setting<Source, int> where Source : Enum
    {
        public SettingEnumInt(Source defaultValue) : base(defaultValue, null, null, null)
        {
            this.sourcetoTarget_ = (sValue) => (int)(object)sValue;
            this.targetToSource_ = (tValue) => (Source)(object)tValue;
        }
    }

    /// <summary>
    /// List of numbers edited as multi-line text, one value per line, each checked against the
    /// inclusive range.
    /// </summary>
    public class SettingListOfNumberString<T> : Setting<List<T>, string> where T : IComparable
    {
        readonly T min_;
        readonly T max_;

        public SettingListOfNumberString(List<T> defaultValue, T min, T max) : base(defaultValue, null, null, null)
        {
            this.min_ = min;
            this.max_ = max;
        }

        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if (revalidate || !Equals(tValue, tValue_))
            {
                List<T> tVal = new List<T>();
                string error = null;
                // Lines are split on Environment.NewLine, and blank lines are skipped.
                var values = System.Text.RegularExpressions.Regex.Split(tValue, Environment.NewLine);
                foreach (string val in values)
                {
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        continue;
                    }
                    try
                    {
                        // A line that fails to parse or falls out of range is dropped, and error
                        // keeps only the message from the last bad line. With min 1 and max 10,
                        // the lines "3", "42" and "x" give the source [3] and the "not a Int32!!"
                        // message.
                        T tempVal = (T)Convert.ChangeType(val, typeof(T));
                        try
                        {
                            if (tempVal.CompareTo(min_) < 0 || tempVal.CompareTo(max_) > 0)
                            {
                                error = "At least one line is not in the range " + min_ + " - " + max_ + ".";
                            }
                            else
                            {
                                tVal.Add(tempVal);
                            }
                        }
                        catch (Exception ex)
                        {
                            error = "Error: " + ex.Message;
                        }
                    }
                    catch
                    {
                        error = "At least one line is not a " + typeof(T).Name + "!!";
                    }
                }
                // Unlike the base class, the valid entries become the source even when there is an
                // error, rather than the default; the target keeps the full text.
                setFinally(key, tValue, tVal, error);
                return;
            }
        }

        protected override void setSourceIntern(List<T> sValue, string key)
        {
            // List equality is by reference, so a new list with the same items still counts as a
            // change.
            if (!isInitialized || !Equals(sValue, this.sValue_))
            {
                // The items are joined with Utils.nl to form the target text.
                setFinally(key, string.Join(Utils.nl, sValue), sValue, null);
            }
        }
    }

    public class SettingListOfStringString : Setting<List<string>, string>
    {
        public SettingListOfStringString(List<string> defaultValue,
            Func<string, string> validation = null,
            Func<List<string>, string> sourceToTarget = null,
            Func<string, List<string>> targetToSource = null)
        : base(defaultValue, validation, sourceToTarget, targetToSource)
        {
        }

        public override void setTarget(string tValue, [CallerMemberName] string key = null, bool revalidate = false)
        {
            if (revalidate || !Equals(tValue, tValue_))
            {
                List<string> tVal = new List<string>();
                string error = null;
                var values = System.Text.RegularExpressions.Regex.Split(tValue, Environment.NewLine);
                foreach (string val in values)
                {
                    if (string.IsNullOrWhiteSpace(val))
                        continue;
                    // Target is a string, so validation_ is applied to each line separately;
                    // rejected lines are left out of the source.
                    var valError = validation_?.Invoke(val);
                    if (valError != null)
                        error = valError;
                    else
                        tVal.Add(val);
                }
                setFinally(key, tValue, tVal, error);
                return;
            }
        }

        protected override void setSourceIntern(List<string> sValue, string key)
        {
            if (!isInitialized || !Equals(sValue, this.sValue_))
            {
                setFinally(key, string.Join(Utils.nl, sValue), sValue, null);
            }
        }

        public void addToSource(string value)
        {
            // Copies the current list, or an empty one if there is none, and appends the value.
            // The new reference passes the reference equality check, and duplicates are allowed.
            setSourceIntern(new List<string>(sValue_ ?? new List<string>()) { value }, key);
        }
    }
}
