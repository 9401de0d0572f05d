/*
 * Dialog content with an editable combo box for a file name; DialogWindow calls Validate when OK,
 * Yes or Enter accepts, and stays open while it returns false with a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_Resources
{
    /// <summary>
    /// Dialog content asking for a file name. The existing names are offered in the list (picking
    /// one means overwriting it, which the caller confirms); reserved names are refused.
    /// </summary>
    public class FileNameInputDialog : UserControl, IValidateDialog
    {
        private readonly List<string> _reservedNames;
        private readonly ComboBox _nameBox;

        public FileNameInputDialog(List<string> existingNames, List<string> reservedNames, string currentName)
        {
            // Null lists become empty ones, so Validate and the combo box never see null.
            _reservedNames = reservedNames ?? new List<string>();

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "Name:", Margin = new Thickness(0, 0, 0, 4) });
            _nameBox = new ComboBox
            {
                IsEditable = true,
                ItemsSource = existingNames ?? new List<string>(),
                Text = currentName ?? string.Empty,
                MinWidth = 250
            };
            panel.Children.Add(_nameBox);
            Content = panel;

            // Focus is set on Loaded, once the box is part of a displayed tree.
            Loaded += (sender, e) => _nameBox.Focus();
        }

        /// <summary>
        /// The name entered, without surrounding spaces.
        /// </summary>
        public string FileName
        {
            // For example "  report " gives "report".
            get { return (_nameBox.Text ?? string.Empty).Trim(); }
        }

        public bool Validate(out string error)
        {
            error = null;
            var name = FileName;
            // Checks run in order and stop at the first failure: empty, illegal character,
            // reserved name. A name already in the list is not refused here.
            if (string.IsNullOrEmpty(name))
            {
                error = "Please enter a name.";
            }
            else if (!ResourcesUtils.CheckForIllegalCharacter(name, out char illegalChar))
            {
                error = $"The character '{illegalChar}' is not allowed in a name.";
            }
            else if (_reservedNames.Any(r => string.Equals(r, name, StringComparison.OrdinalIgnoreCase)))
            {
                error = $"The name \"{name}\" is reserved. Please choose another name.";
            }
            return error == null;
        }
    }
}
