/*
 * Holds one settings step: its names, a list of T parameters, optional workflow keys and display
 * flags. IsExpanded and IsVisible raise change notifications through SetField, while Visible is a
 * plain property. When an advanced-mode flag is supplied, each change to it is passed on as a
 * change of Parameters.
 */
using System.Collections.Generic;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    public class StepVM<T> : BaseVM
    {
        private readonly ViewProperty<bool> _isAdvanced;
        public string StepName { get; private set; }

        public string StepDisplayName { get; private set; }

        public List<T> Parameters { get; private set; }

        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetField(ref _isExpanded, value); }
        }

        public HashSet<string> WorkflowKeys { get; private set; }

        private bool _isVisible = true;
        public bool IsVisible 
        { 
            get { return _isVisible; } 
            set { SetField(ref _isVisible, value); }
        }

        public bool Visible { get; set; }

        public StepVM(string stepName, string stepDisplayName, bool visible, HashSet<string> workflowsKeys = null, ViewProperty<bool> isAdvanced = null)
        {
            StepName            = stepName;
            StepDisplayName     = stepDisplayName;
            Parameters          = new List<T>();
            // Stays null when the caller omits the keys.
            WorkflowKeys        = workflowsKeys;
            Visible             = visible;

            // The handler is attached only when an advanced-mode flag is supplied.
            if (isAdvanced != null)
            {
                _isAdvanced      = isAdvanced;
                _isAdvanced.PropertyChanged += IsAdvanced_PropertyChanged;
            }
        }

        private void IsAdvanced_PropertyChanged()
        {
            // The list instance is unchanged; raising Parameters makes bindings re-read it when
            // the advanced flag toggles.
            OnPropertyChanged(nameof(Parameters));
        }
    }
}
