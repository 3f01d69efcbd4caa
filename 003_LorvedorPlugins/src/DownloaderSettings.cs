/*
 * Holds the Downloader window's state: persistent write and read inputs, plus non-persistent UI
 * state such as the target lists, the progress bar and GuiEnabled. Each input is a typed setting
 * object paired with a [Persistent] string property that goes through the object's targetVal and
 * setTarget. The Downloader reads typed values through sourceVal and sets this object as its
 * DataContext. The write and read groups mirror each other, differing in their default target and
 * expanded flag.
 */
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using JalveTia.C;

namespace Lorvedor.Plugins {
    public class DownloaderSettings : PluginSettings {
        /// <summary>
        /// The write section starts expanded, while readExpanded starts collapsed.
        /// </summary>
        public readonly SettingPlain<bool> writeExpanded = new(true, nameof(writeExpanded));
        [Persistent] public bool WriteExpanded { get => writeExpanded.targetVal; set => writeExpanded.setTarget(value); }

        private List<FlashTarget> flashTargetsWrite_ = new();
        /// <summary>
        /// Starts empty; the Downloader constructor fills it with every FlashTarget.
        /// </summary>
        [NotPersistent] public List<FlashTarget> FlashTargetsWrite { get => flashTargetsWrite_; set => setNotPersistent(ref flashTargetsWrite_, value); }

        /// <summary>
        /// Defaults to Bootloader, so a fresh write is aimed at that target.
        /// </summary>
        public readonly SettingEnumString<FlashTarget> flashTargetWrite = new(FlashTarget.Bootloader, (FlashTarget)(-1), name: nameof(flashTargetWrite)); // Hack: invalid -1
        [Persistent] public string? FlashTargetWrite { get => flashTargetWrite.targetVal; set => flashTargetWrite.setTarget(value); }

        /// <summary>
        /// The first two arguments are 0xFFFFFFFF, one above the 0xFFFFFFFE passed last; the
        /// address only reaches the FlashConfig for the Generic target.
        /// </summary>
        public readonly SettingNumberString<uint> flashAddressWrite = new(0xFFFFFFFF, 0xFFFFFFFF, 0, 0xFFFFFFFE, name: nameof(flashAddressWrite));
        [Persistent] public string? FlashAddressWrite { get => flashAddressWrite.targetVal; set => flashAddressWrite.setTarget(value); }

        public readonly SettingEnumString<FlashId> flashIdWrite = new(FlashId.Eeprom, (FlashId)(-1), name: nameof(flashIdWrite)); // Hack: invalid: -1
        [Persistent] public string? FlashIdWrite { get => flashIdWrite.targetVal; set => flashIdWrite.setTarget(value); }

        /// <summary>
        /// Validated by Validation.fileExistsValidation; the Downloader sets it from the open
        /// dialog and from a dropped file.
        /// </summary>
        public readonly SettingStringString filenameWrite = new(string.Empty, Validation.fileExistsValidation, name: nameof(filenameWrite));
        [Persistent] public string? FilenameWrite { get => filenameWrite.targetVal; set => filenameWrite.setTarget(value); }


        public readonly SettingPlain<bool> readExpanded = new(false, nameof(readExpanded));
        [Persistent] public bool ReadExpanded { get => readExpanded.targetVal; set => readExpanded.setTarget(value); }

        private List<FlashTarget> flashTargetsRead_ = new();
        [NotPersistent] public List<FlashTarget> FlashTargetsRead { get => flashTargetsRead_; set => setNotPersistent(ref flashTargetsRead_, value); }

        /// <summary>
        /// Defaults to LogFiles, the target for which the read dialog offers the .tar.gz filter.
        /// </summary>
        public readonly SettingEnumString<FlashTarget> flashTargetRead = new(FlashTarget.LogFiles, (FlashTarget)(-1), name: nameof(flashTargetRead)); // Hack: invalid -1
        [Persistent] public string? FlashTargetRead { get => flashTargetRead.targetVal; set => flashTargetRead.setTarget(value); }

        /// <summary>
        /// Same arguments as flashAddressWrite; read and write addresses are kept apart so that
        /// each section remembers its own.
        /// </summary>
        public readonly SettingNumberString<uint> flashAddressRead = new(0xFFFFFFFF, 0xFFFFFFFF, 0, 0xFFFFFFFE, name: nameof(flashAddressRead));
        [Persistent] public string? FlashAddressRead { get => flashAddressRead.targetVal; set => flashAddressRead.setTarget(value); }

        public readonly SettingEnumString<FlashId> flashIdRead = new(FlashId.Eeprom, (FlashId)(-1), name: nameof(flashIdRead)); // Hack: invalid: -1
        [Persistent] public string? FlashIdRead { get => flashIdRead.targetVal; set => flashIdRead.setTarget(value); }


        /// <summary>
        /// Progress bar state shared by both progress callbacks; it starts as a hidden, empty green
        /// bar on white.
        /// </summary>
        private int progressValue_ = 0;
        private Visibility progressVisibility_ = Visibility.Collapsed;
        private SolidColorBrush progressForeground_ = Brushes.Green;
        private SolidColorBrush progressBackground_ = Brushes.White;
        private bool guiEnabled_ = true;


        [NotPersistent] public int ProgressValue { get => progressValue_; set => setNotPersistent(ref progressValue_, value); }
        [NotPersistent] public Visibility ProgressVisibility { get => progressVisibility_; set => setNotPersistent(ref progressVisibility_, value); }
        [NotPersistent] public SolidColorBrush ProgressForeground { get => progressForeground_; set => setNotPersistent(ref progressForeground_, value); }
        [NotPersistent] public SolidColorBrush ProgressBackground { get => progressBackground_; set => setNotPersistent(ref progressBackground_, value); }
        /// <summary>
        /// Cleared by the Downloader while a flash write or read runs, and set again when it ends.
        /// </summary>
        [NotPersistent] public bool GuiEnabled { get => guiEnabled_; set => setNotPersistent(ref guiEnabled_, value); }


        /// <summary>
        /// Only passes through to the base; the Downloader constructor calls init with the merged
        /// dictionary afterwards.
        /// </summary>
        public DownloaderSettings(IPluginHost pluginHost, string typeName) : base(pluginHost, typeName) {
        }
    }
}
