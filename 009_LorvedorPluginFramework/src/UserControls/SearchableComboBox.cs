using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

using JalveTia.Classes;
using System.Windows;
using System.Windows.Input;
using JalveTia;

namespace Lorvedor.PluginFramework.UserControls
{
    /// <summary>
    /// Editable combo box that filters its items by space-separated terms while the user types and
    /// selects an item whose denotation matches the text exactly.
    /// </summary>
    public class SearchableComboBox : ComboBox
    {
        private TextBox textBox;
        private bool internalSelectionChange_;
        private bool internalDropDownOpen_;
        private bool userTyping_;
        private string textLast = "";
        private string[] searchTerms_ = System.Array.Empty<string>();
        private LorvedorTofApiSettings lorvedorTofApiSettings_;

        /// <summary> Constructor.
        /// </summary>
        public SearchableComboBox()
        {
            // Built-in text search and current-item sync would fight the custom filter and
            // selection logic, so they are switched off.
            StaysOpenOnEdit = true;
            IsTextSearchEnabled = false;
            IsEditable = true;
            IsSynchronizedWithCurrentItem = false;

            Loaded += SearchableComboBox_Loaded;

            // Intercept cut/paste commands
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecuted);
        }

        private void SearchableComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The editable text box only exists once the template is applied, hence the lookup on
            // Loaded; without a template the control does no filtering.
            textBox = (Template?.FindName("PART_EditableTextBox", this)) as TextBox;
            if (textBox != null)
            {
                textBox.TextChanged += TextBox_TextChanged;
                // Runs once so text set before loading is matched against the items.
                TextBox_TextChanged(null, null);
            }
        }

        /// <summary>
        /// Call once per settings instance; each call subscribes again and adds the existing
        /// configs again, so items would be duplicated.
        /// </summary>
        public void setSource(LorvedorTofApiSettings lorvedorTofApiSettings)
        {
            lorvedorTofApiSettings_ = lorvedorTofApiSettings;
            lorvedorTofApiSettings.addRegisterConfigsEvent += addRegisterConfigsEventHandler;
            lorvedorTofApiSettings_.removeRegisterConfigsEvent += removeRegisterConfigsEventHandler;

            // Add already existing register configs
            addRegisterConfigsEventHandler(lorvedorTofApiSettings_.RegisterConfigs);
        }

        private void addRegisterConfigsEventHandler(IEnumerable<RegisterConfig> registerConfigs)
        {
            // Events may arrive on another thread, so the Items change is marshalled to the
            // dispatcher.
            Action action = () =>
            {
                foreach (var registerConfig in registerConfigs)
                {
                    Items.Add(registerConfig);
                }

                // Handle denotation which is already in the text box
                TextBox_TextChanged(null, null);
            };
            this.Dispatcher.BeginInvoke(action);
        }

        private void removeRegisterConfigsEventHandler(IEnumerable<RegisterConfig> registerConfigs)
        {
            Action action = () =>
            {
                // Removing items can clear the selection and with it the text, so the text is
                // saved and restored.
                string text = textBox?.Text;
                foreach (var registerConfig in registerConfigs)
                {
                    Items.Remove(registerConfig);
                }

                // Handle denotation which is already in the text box
                if (textBox != null)
                {
                    textBox.Text = text;
                }
            };
            this.Dispatcher.BeginInvoke(action);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            textBox.SelectAll();
            base.OnMouseDoubleClick(e);
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            // Only a user-opened drop down shows the full list; the flag lets an open triggered by
            // typing keep its filter.
            if (!internalDropDownOpen_)
            {
                this.Items.Filter = null;
            }
            internalDropDownOpen_ = false;
            base.OnDropDownOpened(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            // Remove the filter when the drop down is closed
            this.Items.Filter = null;

            base.OnDropDownClosed(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Enter is excluded so confirming a choice is not treated as editing the search text.
            if (e.Text != "\r")
            {
                userTyping_ = true;
            }

            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // These keys edit text without producing text input, so they are caught here.
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Space)
            {
                userTyping_ = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Update the typing status when cutting or pasting with the keyboard
            if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                userTyping_ = true;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBox == null)
            {
                return;
            }

            // Skips the TextChanged raised by our own SelectedItem reset, which would otherwise
            // filter again.
            if (internalSelectionChange_)
            {
                internalSelectionChange_ = false;
                return;
            }

            var text = textBox.Text ?? "";

            // When the user removes part of a selected name we need to clear 
            // the selection so the text is considered new.
            if (userTyping_)
            {
                userTyping_ = false;

                // User intentionally removing characters, not attempting autocomplete.
                if (text.Trim().Length < textLast.Length && SelectedItem != null && text != ((RegisterConfig)SelectedItem).denotation)
                {
                    int caret = textBox.CaretIndex;

                    internalSelectionChange_ = true;
                    SelectedItem = null;
                    textBox.Text = text;
                    textBox.CaretIndex = caret;
                }

                // Handle excessive white spaces
                while (text.Contains("  "))
                {
                    text = text.Replace("  ", " ");
                }

                // Determine filter terms
                text = text.Trim();

                // Hide the popup if the user deleted the search text
                if (text.Length < 2 && textLast.Length >= 2 && IsDropDownOpen)
                {
                    int caret = textBox.CaretIndex;
                    IsDropDownOpen = false;
                    textBox.CaretIndex = caret;
                }

                // Display the dropdown when the user wants to search and has more than one character
                if (text.Length >= 2 && !string.Equals(text, textLast, StringComparison.InvariantCultureIgnoreCase))
                {
                    searchTerms_ = text.Split(' ');
                    Items.Filter = filter;

                    // Show the drop down to display all of the possible options
                    if (!IsDropDownOpen && Items.Count > 0)
                    {
                        // Show the dropdown without selecting the text
                        int caret = textBox.CaretIndex;
                        // Marks the open as internal so OnDropDownOpened keeps the filter; opening
                        // the drop down moves the caret, so it is restored.
                        internalDropDownOpen_ = true;
                        IsDropDownOpen = true;
                        textBox.CaretIndex = caret;
                    }

                    // If there's only one item left which matches the search, why not just choose it once
                    if (IsDropDownOpen && Items.Count == 1 && text.Equals(((RegisterConfig)Items[0]).denotation, StringComparison.InvariantCultureIgnoreCase))
                    {
                        int caret = textBox.CaretIndex;

                        // Auto complete the current denotation
                        IsDropDownOpen = false;
                        textBox.Text = ((RegisterConfig)Items[0]).denotation;
                        textBox.CaretIndex = caret;
                    }
                }
            }

            // Stored after collapsing and trimming when typing, so the next comparison uses the
            // normalised form.
            textLast = text;

            // Update the user's picker selection based on their text
            // This allows users to press "tab" to select the first highlighted
            // option and continue typing the next part of the sentence.
            //
            // Even though this can be done with the Autocomplete, setting these
            // properties will make WPF select the item to create consistency.
            if (SelectedItem == null)
            {
                // As the user types, check if a perfect match is available
                // and use that as the SelectedItem.
                var items = lorvedorTofApiSettings_?.RegisterConfigs.ToArray();
                if (items != null)
                {
                    foreach (RegisterConfig temp in items)
                    {
                        // Exact, case-sensitive match; the first matching config wins.
                        if (temp?.denotation == text)
                        {
                            SelectedItem = temp; return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An item passes only if every term occurs in its denotation, ignoring case; with no terms
        /// every item passes.
        /// </summary>
        private bool filter(object item)
        {
            var denotation = ((RegisterConfig)item).denotation;
            foreach (var term in searchTerms_)
            {
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(denotation, term, CompareOptions.IgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
