/*
 * Holds a named option with a main and an extended display label and a checked flag, whose changes
 * go through the inherited SetField.
 */
using AGATHA_Resources;

namespace AGATHA_ResultViews.FormatResults
{
    public class Parameter : BaseVM
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }

        public string ExtendedDisplayName { get; set; }

        private bool _isChecked;
        public bool IsChecked {
            get { return _isChecked; }
            set { SetField(ref _isChecked, value); }
        }

        public Parameter(string name, string displayName, string extDisplayName = "", bool set = false, ParamFlags paramFlag = ParamFlags.NotRequired) 
        {
            Name = name;
            DisplayName = displayName;
            IsChecked = set;
            ExtendedDisplayName = extDisplayName;
        }

        public override string ToString()
        {
            // Gives the name and the checked state separated by a space, so a checked parameter
            // named "sort" prints "sort True".
            return string.Format(@"{0} {1}", Name, IsChecked);
        }
    }
}
