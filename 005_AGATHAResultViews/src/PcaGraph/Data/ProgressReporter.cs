/*
 * Forwards progress updates to a dialog service: the progress fraction, the message and whether
 * progress is shown. It also exposes the cancellation source given at construction.
 */
using System.Threading;
using DataAccess.Services;

namespace AGATHA_ResultViews.PcaGraph.Data
{

    class ProgressReporter : IProgressReporter
    {
        private IDialogService _dialogService;
        public ProgressReporter(IDialogService dialogService, CancellationTokenSource cancellationSource)
        {
            _dialogService = dialogService;
            CancellationSource = cancellationSource;
        }

        /// <summary>
        /// The progress value is the fraction of steps done, so step 3 of 4 gives 0.75. A
        /// totalSteps of 0 hides progress and sets it to 0.
        /// </summary>
        public void ReportProgress(string message, int currentStep, int totalSteps)
        {
            double totalProgress = 0;
            if (totalSteps != 0)
            {
                totalProgress = ((double)currentStep) / ((double)totalSteps);
                _dialogService.ShowProgress = true;
            }
            else
            {
                _dialogService.ShowProgress = false;
            }
            
            _dialogService.Progress = totalProgress;
            _dialogService.Message = message;
        }

        public void SetMessage(string message)
        {
            _dialogService.Message = message;
        }

        /// <summary>
        /// Only turns the progress display on; the cancellationAvailable argument changes nothing
        /// here.
        /// </summary>
        public void ShowIndicator(bool cancellationAvailable)
        {
            _dialogService.ShowProgress = true;
        }

        public void HideIndicator()
        {
            _dialogService.ShowProgress = false;
        }

        public CancellationTokenSource CancellationSource { get; }
    }
}
