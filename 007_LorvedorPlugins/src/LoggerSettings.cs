/*
 * Holds a plugin's settings on top of PluginSettings. Each persistent value lives in a public
 * readonly Setting wrapper field, and a property of matching name reads the wrapper's targetVal
 * and writes through its setTarget. Numeric wrappers are exposed as strings, because their
 * properties return targetVal directly. The constructor creates the two nested ModuleSettings
 * lists and attaches LorvedorTofApi-based validators to the two register wrappers. A last group of
 * fields holds status text, a register configuration and an input flag, written through the base
 * helper setNotPersistent rather than through a wrapper.
 */
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using System.Collections.Generic;
using JalveTia.Classes;

namespace Lorvedor.Plugins
{
    public class LoggerSettings : PluginSettings
    {
        /// <summary>
        /// The base constructor runs first with the host and type name. In C# field initializers
        /// run before any constructor body, so registerDenotation and registerDenotations already
        /// exist when setValidation is called on them below.
        /// </summary>
        public LoggerSettings(IPluginHost pluginHost, string typeName)
            : base(pluginHost, typeName)
        {
            // Both lists are created here and their properties have no setter, so each list object
            // stays fixed for the lifetime of the instance. Code can add or remove entries but
            // cannot swap in another list.
            RegisterControlVariablesSweepsSettings = new List<ModuleSettings>();
            RegisterControlVariablesWhilstsSettings = new List<ModuleSettings>();

            // A validation callback is attached after construction because it calls
            // LorvedorTofApi. A field initializer could not take this lambda in the same form. The
            // result of isValid is passed through unchanged, with null meaning the register name
            // or address is accepted.
            registerDenotation.setValidation((denotation) =>
            {
                return LorvedorTofApi.isValid(denotation);
            });
            // The list wrapper gets the same kind of callback, but unlike the single-register one
            // above it does not pass isValid's result through.
            registerDenotations.setValidation((denotation) =>
            {
                // Any non-null result from isValid is replaced by one fixed message, whatever its
                // wording. For example, if isValid returns a message naming one specific problem,
                // only the generic text below comes back to the setting. A null result stays null.
                if (LorvedorTofApi.isValid(denotation) != null)
                {
                    return "At least one invalid register name or address";
                }
                else
                {
                    return null; // All are valid
                }
            });
        }

        /// <summary>
        /// Both nested lists start empty, and nothing in this class adds entries to them.
        /// </summary>
        [Nested]
        public List<ModuleSettings> RegisterControlVariablesSweepsSettings { get; }
        [Nested]
        public List<ModuleSettings> RegisterControlVariablesWhilstsSettings { get; }

		#region Loaded from LoggerSettings.xml

        /// <summary>
        /// Every property in this region follows one pattern: the getter returns the wrapper's
        /// targetVal and the setter passes the new value to setTarget. The wrapper field, not the
        /// property, holds the value.
        /// </summary>
        [Persistent]
        public string ResultsDirectory
        {
            get
            {
                return resultsDirectory.targetVal;
            }
            set
            {
                resultsDirectory.setTarget(value);
            }
        }
        /// <summary>
        /// Unlike the two register wrappers, this one gets its validator, Validation.pathExists, at
        /// construction. Its starting value is a fixed directory path.
        /// </summary>
        public readonly SettingStringString resultsDirectory = new SettingStringString(@"c:\LoggerResults", Validation.pathExists);

        /// <summary>
        /// The additional-info text and the two description/value column pairs below all start as
        /// empty strings. They use plain wrappers with no validator supplied here.
        /// </summary>
        [Persistent]
        public string InfoAdditional
        {
            get
            {
                return infoAdditional.targetVal;
            }
            set
            {
                infoAdditional.setTarget(value);
            }
        }
        public readonly SettingPlain<string> infoAdditional = new SettingPlain<string>("");

        [Persistent]
        public string InfoColDescription1
        {
            get
            {
                return infoColDescription1.targetVal;
            }
            set
            {
                infoColDescription1.setTarget(value);
            }
        }
        public readonly SettingPlain<string> infoColDescription1 = new SettingPlain<string>("");

        [Persistent]
        public string InfoColValue1
        {
            get
            {
                return infoColValue1.targetVal;
            }
            set
            {
                infoColValue1.setTarget(value);
            }
        }
        public readonly SettingPlain<string> infoColValue1 = new SettingPlain<string>("");

        [Persistent]
        public string InfoColDescription2
        {
            get
            {
                return infoColDescription2.targetVal;
            }
            set
            {
                infoColDescription2.setTarget(value);
            }
        }
        public readonly SettingPlain<string> infoColDescription2 = new SettingPlain<string>("");

        [Persistent]
        public string InfoColValue2
        {
            get
            {
                return infoColValue2.targetVal;
            }
            set
            {
                infoColValue2.setTarget(value);
            }
        }
        public readonly SettingPlain<string> infoColValue2 = new SettingPlain<string>("");

        /// <summary>
        /// The property type is string although the wrapper is SettingNumberString&lt;int&gt;,
        /// since targetVal is returned unchanged. Callers therefore get and set the text form of
        /// the number.
        /// </summary>
        [Persistent]
        public string CaptureSkipRatio1
        {
            get
            {
                return captureSkipRatio1.targetVal;
            }
            set
            {
                captureSkipRatio1.setTarget(value);
            }
        }
        /// <summary>
        /// The two skip ratios differ only in their first and third arguments: 1 here, against 0
        /// for captureSkipRatio2. Both take int.MaxValue as their last argument.
        /// </summary>
        public readonly SettingNumberString<int> captureSkipRatio1 = new SettingNumberString<int>(1, 0, 1, int.MaxValue);

        [Persistent]
        public string CaptureSkipRatio2
        {
            get
            {
                return captureSkipRatio2.targetVal;
            }
            set
            {
                captureSkipRatio2.setTarget(value);
            }
        }
        public readonly SettingNumberString<int> captureSkipRatio2 = new SettingNumberString<int>(0, 0, 0, int.MaxValue);

        [Persistent]
        public string FramesToCapture
        {
            get
            {
                return framesToCapture.targetVal;
            }
            set
            {
                framesToCapture.setTarget(value);
            }
        }
        /// <summary>
        /// This is the only long-typed numeric setting. Its last argument is long.MaxValue, where
        /// the int settings use int.MaxValue.
        /// </summary>
        public readonly SettingNumberString<long> framesToCapture = new SettingNumberString<long>(0, 0, 0, long.MaxValue);

        /// <summary>
        /// Boolean settings use SettingPlain&lt;bool&gt;, so their properties carry a bool directly
        /// instead of text. Every bool wrapper in this region starts false.
        /// </summary>
        [Persistent]
        public bool LogFrameEnabled
        {
            get
            {
                return logFrameEnabled.targetVal;
            }
            set
            {
                logFrameEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logFrameEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public bool RoiEnabled
        {
            get
            {
                return roiEnabled.targetVal;
            }
            set
            {
                roiEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> roiEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogFrameRoiEnabled
        {
            get
            {
                return logFrameRoiEnabled.targetVal;
            }
            set
            {
                logFrameRoiEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logFrameRoiEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public string FramesToAverage
        {
            get
            {
                return framesToAverage.targetVal;
            }
            set
            {
                framesToAverage.setTarget(value);
            }
        }
        /// <summary>
        /// Unlike the skip ratios, all of the first three arguments here are 1.
        /// </summary>
        public readonly SettingNumberString<int> framesToAverage = new SettingNumberString<int>(1, 1, 1, int.MaxValue);

        [Persistent]
        public bool LogFrameRoiFrmavgEnabled
        {
            get
            {
                return logFrameRoiFrmavgEnabled.targetVal;
            }
            set
            {
                logFrameRoiFrmavgEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logFrameRoiFrmavgEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogFrameRoiFrmavgPixavgEnabled
        {
            get
            {
                return logFrameRoiFrmavgPixavgEnabled.targetVal;
            }
            set
            {
                logFrameRoiFrmavgPixavgEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logFrameRoiFrmavgPixavgEnabled = new SettingPlain<bool>(false);

        /// <summary>
        /// The four ROI coordinate properties, start X/Y and end X/Y, share the same
        /// string-over-number pattern.
        /// </summary>
        [Persistent]
        public string RoiStartX
        {
            get
            {
                return roiStartX.targetVal;
            }
            set
            {
                roiStartX.setTarget(value);
            }
        }
        /// <summary>
        /// All four ROI wrappers take identical arguments, (-1, -1, 0, int.MaxValue), so start and
        /// end coordinates share one starting value and one set of limits.
        /// </summary>
        public readonly SettingNumberString<int> roiStartX = new SettingNumberString<int>(-1, -1, 0, int.MaxValue);

        [Persistent]
        public string RoiStartY
        {
            get
            {
                return roiStartY.targetVal;
            }
            set
            {
                roiStartY.setTarget(value);
            }
        }
        public readonly SettingNumberString<int> roiStartY = new SettingNumberString<int>(-1, -1, 0, int.MaxValue);

        [Persistent]
        public string RoiEndX
        {
            get
            {
                return roiEndX.targetVal;
            }
            set
            {
                roiEndX.setTarget(value);
            }
        }
        public readonly SettingNumberString<int> roiEndX = new SettingNumberString<int>(-1, -1, 0, int.MaxValue);

        [Persistent]
        public string RoiEndY
        {
            get
            {
                return roiEndY.targetVal;
            }
            set
            {
                roiEndY.setTarget(value);
            }
        }
        public readonly SettingNumberString<int> roiEndY = new SettingNumberString<int>(-1, -1, 0, int.MaxValue);

        [Persistent]
        public string RegisterDenotation
        {
            get
            {
                return registerDenotation.targetVal;
            }
            set
            {
                registerDenotation.setTarget(value);
            }
        }
        /// <summary>
        /// This wrapper starts as an empty string with no validator. Its check is attached in the
        /// constructor body instead of here.
        /// </summary>
        public readonly SettingStringString registerDenotation = new SettingStringString("");

        [Persistent]
        public string RegisterDenotations
        {
            get
            {
                return registerDenotations.targetVal;
            }
            set
            {
                registerDenotations.setTarget(value);
            }
        }
        /// <summary>
        /// The wrapper holds a list of strings, yet the property type is string, so targetVal here
        /// is the list's string form. That string is what gets read and written through
        /// RegisterDenotations.
        /// </summary>
        public readonly SettingListOfStringString registerDenotations = new SettingListOfStringString(new List<string>());

        [Persistent]
        public string RegisterReadFrequency
        {
            get
            {
                return registerReadFrequency.targetVal;
            }
            set
            {
                registerReadFrequency.setTarget(value);
            }
        }
        /// <summary>
        /// This is the only double-typed setting. Its last two arguments, 0.001 and 50, are finite,
        /// whereas the int settings end with their type's maximum.
        /// </summary>
        public readonly SettingNumberString<double> registerReadFrequency = new SettingNumberString<double>(0, 0, 0.001, 50);

        [Persistent]
        public bool LogChannelsToMatEnabled
        {
            get
            {
                return logChannelsToMatEnabled.targetVal;
            }
            set
            {
                logChannelsToMatEnabled.setTarget(value);
            }
        }
        /// <summary>
        /// Six output flags follow, in two sets of three for the Mat and Line forms. Each set has a
        /// channels, a frames and a frames-with-channels flag.
        /// </summary>
        public readonly SettingPlain<bool> logChannelsToMatEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogFramesToMatEnabled
        {
            get
            {
                return logFramesToMatEnabled.targetVal;
            }
            set
            {
                logFramesToMatEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logFramesToMatEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogFramesChannelsToMatEnabled
        {
            get
            {
                return logFramesChannelsToMatEnabled.targetVal;
            }
            set
            {
                logFramesChannelsToMatEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logFramesChannelsToMatEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogChannelsToLineEnabled
        {
            get
            {
                return logChannelsToLineEnabled.targetVal;
            }
            set
            {
                logChannelsToLineEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logChannelsToLineEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogFramesToLineEnabled
        {
            get
            {
                return logFramesToLineEnabled.targetVal;
            }
            set
            {
                logFramesToLineEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logFramesToLineEnabled = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogFramesChannelsToLineEnabled
        {
            get
            {
                return logFramesChannelsToLineEnabled.targetVal;
            }
            set
            {
                logFramesChannelsToLineEnabled.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logFramesChannelsToLineEnabled = new SettingPlain<bool>(false);

        /// <summary>
        /// The three flags below, for register changes and the Bltstream variants, each start false
        /// like the other bool settings.
        /// </summary>
        [Persistent]
        public bool LogRegisterChanges
        {
            get
            {
                return logRegisterChanges.targetVal;
            }
            set
            {
                logRegisterChanges.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logRegisterChanges = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogBltstreamOnRegChange
        {
            get
            {
                return logBltstreamOnRegChange.targetVal;
            }
            set
            {
                logBltstreamOnRegChange.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logBltstreamOnRegChange = new SettingPlain<bool>(false);

        [Persistent]
        public bool LogBltstream
        {
            get
            {
                return logBltstream.targetVal;
            }
            set
            {
                logBltstream.setTarget(value);
            }
        }
        public readonly SettingPlain<bool> logBltstream = new SettingPlain<bool>(false);

        #endregion

        #region Not-persistent

        /// <summary>
        /// This field is protected, while the other backing fields here are private. A subclass can
        /// therefore assign logText_ directly and skip setNotPersistent.
        /// </summary>
        protected string logText_ = "";
        [NotPersistent]
        public string LogText
        {
            get
            {
                return logText_;
            }
            set
            {
                // The setter passes a ref to the backing field, so the base helper assigns the
                // field itself. No Setting wrapper is involved.
                setNotPersistent(ref logText_, value);
            }
        }

        /// <summary>
        /// There is no initializer, so RegisterConfig is null until something assigns it.
        /// </summary>
        private RegisterConfig registerConfig_;
        [NotPersistent]
        public RegisterConfig RegisterConfig
        {
            get
            {
                return registerConfig_;
            }
            set
            {
                setNotPersistent(ref registerConfig_, value);
            }
        }

        /// <summary>
        /// The four status strings start as empty strings rather than null, so reads before the
        /// first assignment return "".
        /// </summary>
        private string sweepStatus_ = "";
        [NotPersistent]
        public string SweepStatus
        {
            get
            {
                return sweepStatus_;
            }
            set
            {
                setNotPersistent(ref sweepStatus_, value);
            }
        }

        private string captureStatus_ = "";
        [NotPersistent]
        public string CaptureStatus
        {
            get
            {
                return captureStatus_;
            }
            set
            {
                setNotPersistent(ref captureStatus_, value);
            }
        }

        private string saveStatus_ = "";
        [NotPersistent]
        public string SaveStatus
        {
            get
            {
                return saveStatus_;
            }
            set
            {
                setNotPersistent(ref saveStatus_, value);
            }
        }

        private string whilstStatus_ = "";
        [NotPersistent]
        public string WhilstStatus
        {
            get
            {
                return whilstStatus_;
            }
            set
            {
                setNotPersistent(ref whilstStatus_, value);
            }
        }

        /// <summary>
        /// This is the only flag outside the persistent region, and the only flag in the class,
        /// that starts true. InputEnabled reads true until something sets it false.
        /// </summary>
        private bool inputEnabled_ = true;
        [NotPersistent]
        public bool InputEnabled
        {
            get
            {
                return inputEnabled_;
            }
            set
            {
                setNotPersistent(ref inputEnabled_, value);
            }
        }
        #endregion
    }
}
