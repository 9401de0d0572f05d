using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// One option of a check list, with whether it is checked.
    /// </summary>
    public class CheckListItemVM : BaseVM
    {
        private bool _isChecked;

        public CheckListItemVM(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetField(ref _isChecked, value); }
        }
    }
}
