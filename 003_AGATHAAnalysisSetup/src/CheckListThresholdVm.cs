using System;
using System.Collections.Generic;
using System.Windows.Input;
using DataAccess;
using DataAccess.Services;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// A threshold whose value is the ", " separated subset of its options that the user checks in
    /// the CheckListDialog ("check-list").
    /// </summary>
    public class CheckListThresholdVm : ThresholdBaseVm
    {
        private readonly IDialogService _dialogService;

        public ICommand EditCommand { get; private set; }

        public CheckListThresholdVm(IDialogService dialogService, Threshold threshold, ViewProperty<bool> showAdvanced, Action<ThresholdBaseVm> valueChanged, string stepName)
            : base(threshold, showAdvanced, valueChanged, stepName)
        {
            _dialogService = dialogService;
            EditCommand = new GenericCommand(Edit, true);
        }

        /// <summary>
        /// Every option that can be checked.
        /// </summary>
        public List<string> FullCheckList => Threshold.ListOptions ?? new List<string>();

        private void Edit()
        {
            var dialog = new CheckListDialog(this);
            if (_dialogService.ShowDialog(Display, dialog, DialogButtons.OKCancel))
            {
                dialog.Update();
            }
        }
    }
}
