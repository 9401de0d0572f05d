/*
 * Lets the user pick an existing custom view name from a combo box or type a new one, and checks
 * it before saving. Default view names are left out of the list and kept only so Validate can
 * refuse them; the first custom name is preselected when any exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Services;
using System.Windows;
using System.Windows.Controls;
using AGATHA_ResultViews.Table;
using AGATHA_Resources;
using System.Collections;
namespace AGATHA_ResultViews.Table
{
  /// <summary>
  /// Interaction logic for SaveTableViewDialog.xaml
  /// </summary>
  public partial class SaveTableViewDialog : UserControl, IValidateDialog
  {
    private readonly List<string> _customSettings;
    private readonly List<string> _defaultSettings;

    public SaveTableViewDialog(IEnumerable<TableViewSettingVM> viewSettings)
    {
      InitializeComponent();

      this._defaultSettings = viewSettings.Where(v => v.IsDefault).Select(v => v.Name).ToList();
      this._customSettings = viewSettings.Where(v => !v.IsDefault).Select(v => v.Name).ToList();

      this._comboBox.ItemsSource = this._customSettings;
      if (this._customSettings.Count > 0)
        this._comboBox.SelectedIndex = 0;
    }

    /// <summary>
    /// Returns the combo box text, which covers both a selected and a typed name.
    /// </summary>
    public string ViewName
    {
      get { return (this._comboBox != null) ? this._comboBox.Text : null; }
    }
    public bool Validate(out string error)
    {
      string name = this.ViewName;

      if (string.IsNullOrWhiteSpace(name))
      {
        error = "Please enter a name";
        return false;
      }

      // The length and character checks apply to the trimmed name; for example, a name with
      // surrounding spaces around "Sales" counts as 5 characters.
      name = name.Trim();

      if (name.Length > 20)
      {
        error = "The custom view name is too long.";
        return false;
      }

      char illegalChar;
      // A false result means a disallowed character was found, and it is reported through
      // illegalChar.
      if (!ResourcesUtils.CheckForIllegalCharacter(name, out illegalChar))
      {
        error = string.Format("The character {0} is not allowed.", illegalChar);
        return false;
      }

      // Matching is case-insensitive, so a default name in any casing is refused; an existing
      // custom name passes.
      string match = this._defaultSettings.FirstOrDefault(s => s.Equals(name, StringComparison.OrdinalIgnoreCase));
      if (match != null)
      {
        error = string.Format("Cannot override {0}.", match);
        return false;
      }


      error = null;
      return true;
    }

    /// <summary>
    /// Focuses the combo box on load so the user can type a name straight away.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      if (this._comboBox != null)
        this._comboBox.Focus();
    }
  }
}
