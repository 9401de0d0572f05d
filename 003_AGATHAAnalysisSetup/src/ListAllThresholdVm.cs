using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DataAccess;
using DataAccess.Services;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// A threshold holding all options of its list in an order the user sets ("list-all"). The
    /// value is the ", " separated list; EditCommand opens the ListOrderConfigControl to reorder it.
    /// </summary>
    public class ListAllThresholdVm : ThresholdBaseVm
    {
        private readonly IDialogService _dialogService;

        public ICommand EditCommand { get; private set; }

        public ListAllThresholdVm(Threshold threshold, ViewProperty<bool> showAdvanced, Action<ThresholdBaseVm> valueChanged, IDialogService dialogService, string stepName)
            : base(threshold, showAdvanced, valueChanged, stepName)
        {
            _dialogService = dialogService;
            EditCommand = new GenericCommand(Edit, true);
        }

        /// <summary>
        /// The items in their current order: the current value, or the options while it is empty.
        /// </summary>
        public IEnumerable<string> OrderedItems => string.IsNullOrWhiteSpace(CurrentValue)
            ? (IEnumerable<string>)(Threshold.ListOptions ?? new List<string>())
            : CurrentValue.Split(',');

        private void Edit()
        {
            var control = new ListOrderConfigControl(OrderedItems);
            if (_dialogService.ShowDialog(Display, control, DialogButtons.OKCancel))
            {
                CurrentValue = string.Join(", ", control.OrderItList.Select(i => i.Name));
            }
        }
    }
}
