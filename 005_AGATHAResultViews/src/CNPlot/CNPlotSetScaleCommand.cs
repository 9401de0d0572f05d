using System;
using System.Windows.Input;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Scaling;
using DataAccess.Services;

namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// Opens the scale settings dialog and, on OK, passes the chosen auto-scale flag and Y range to
    /// the callback.
    /// </summary>
    public class CNPlotSetScaleCommand : ICommand
    {
        private readonly IScaleSettingsInfo _scaleSettingsInfo;
        private readonly IDialogService _dialogService;
        private readonly Action<bool, GraphRange> _settingsUpdateAction;

        public CNPlotSetScaleCommand(IScaleSettingsInfo scaleSettingsInfo,
            IDialogService dialogService,
            Action<bool, GraphRange> settingsUpdateAction)
        {
            _scaleSettingsInfo = scaleSettingsInfo;
            _dialogService = dialogService;
            _settingsUpdateAction = settingsUpdateAction;
        }

        /// <summary>
        /// Always true, so CanExecuteChanged is never raised.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter) 
        {
            var scaleSettingDialog = new ScaleSettingDialog(_scaleSettingsInfo);
            bool dialogResult = _dialogService.ShowDialog("Scale Settings", scaleSettingDialog, DialogButtons.OkCancel, 300, 250, true, true, false);
            if (dialogResult)
            {
                // Only the Y range goes back to the caller; the dialog's X range is ignored here.
                _settingsUpdateAction?.Invoke(scaleSettingDialog.ScaleSettings.AutoScale, scaleSettingDialog.ScaleSettings.RangeY.GetRange());
            }
        }

        public event EventHandler CanExecuteChanged;
    }
}
