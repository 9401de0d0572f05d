/*
 * Dialog view model that holds the choices for a concordance run in its own fields and syncs them
 * with a ConcordanceSettings object. Reading ConcordanceSettings copies the current fields into
 * the held object and returns it. Assigning it copies that object's values back through the
 * properties, which raises change notifications. Each enum choice is also exposed as a group of
 * radio-style bools: setting one to true changes the enum, setting one to false does nothing, and
 * the enum setter raises change for the whole group so the other bools clear. Choosing a reference
 * comparison also forces the table view.
 */
using System.Windows.Media;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Concordance
{
    internal class CreateConcordanceDialogViewModel : BaseVM
    {
        private ConcordanceSettings _concordanceSettings;

        /// <summary>
        /// These field defaults apply only until a ConcordanceSettings object is assigned.
        /// </summary>
        private SNPComparisonMode _snpMode = SNPComparisonMode.AllSNPs;
        private ConcordanceCompareType _compareType;
        
        private bool _hasSignatureSNPs = true;
        private string _referenceFile;
        
        /// <summary>
        /// On the same scale as ConcordancePercent; under ResultColumnVM's rating rule these
        /// defaults rate 95 as Low, 96 as Marginal and 98.5 as High.
        /// </summary>
        private double _lowThreshold = 95;
        private double _highThreshold = 98;
        
        private Color _lowColor = Colors.Red;
        private Color _middleColor = Colors.Yellow;
        private Color _highColor = Colors.Green;

        private ConcordanceViewType _concordanceViewType;

        /// <summary>
        /// Starts with a fresh settings object so the getter has an instance to fill in.
        /// </summary>
        public CreateConcordanceDialogViewModel()
        {
            _concordanceSettings = new ConcordanceSettings();
            CompareToReference = false;
        }

        /// <summary>
        /// The getter returns the same instance every time and changes it in place, so anyone
        /// holding it sees the values copied in on the next read. HasSignatureSNPs is not carried
        /// in either direction.
        /// </summary>
        public ConcordanceSettings ConcordanceSettings
        {
            get
            {
                if (_concordanceSettings == null)
                    return null;
                _concordanceSettings.ReferenceFile = this.ReferenceFile;
                _concordanceSettings.ConcordanceCompareType = this.ConcordanceCompareType;
                _concordanceSettings.ConcordanceViewType = this.ConcordanceViewType;
                _concordanceSettings.SNPMode = this.SNPMode;
                _concordanceSettings.LowThreshold = this.LowThreshold;
                _concordanceSettings.HighThreshold = this.HighThreshold;
                _concordanceSettings.LowColor = this.LowColor;
                _concordanceSettings.MiddleColor = this.MiddleColor;
                _concordanceSettings.HighColor = this.HighColor;;
                return _concordanceSettings;
            }
            set
            {
                // The assigned object becomes the one the getter later fills in; the values below
                // go through the property setters so bindings are notified.
                this._concordanceSettings = value;
                this.ReferenceFile = this._concordanceSettings.ReferenceFile;
                // This goes through the private enum setter, not the bools, so a reference type
                // loaded here does not force the view type; the stored ConcordanceViewType is
                // applied on the next line.
                this.ConcordanceCompareType = this._concordanceSettings.ConcordanceCompareType;
                this.ConcordanceViewType = this._concordanceSettings.ConcordanceViewType;
                this.SNPMode = this._concordanceSettings.SNPMode;
                this.LowThreshold = this._concordanceSettings.LowThreshold;
                this.HighThreshold = this._concordanceSettings.HighThreshold;
                this.LowColor = this._concordanceSettings.LowColor;
                this.MiddleColor = this._concordanceSettings.MiddleColor;
                this.HighColor = this._concordanceSettings.HighColor;;
            }
        }

        /// <summary>
        /// Private, so outside code changes the compare type only through the four bool properties.
        /// </summary>
        private ConcordanceCompareType ConcordanceCompareType
        {
            get => this._compareType;
            set
            {
                this.SetField(ref this._compareType, value);
                // Raises one change per listed name so every bound option in the group refreshes,
                // including the one that just became false.
                this.OnPropertyChanged(nameof(this.CompareAllCombinations),
                    nameof(this.CompareSelectedSamples),
                    nameof(this.CompareToReference),
                    nameof(this.CompareSelectedSamplesToReference));
            }
        }

        public bool CompareAllCombinations
        {
            get => this.ConcordanceCompareType == ConcordanceCompareType.AllCombinations;
            set
            {
                // A false value is ignored, so unchecking an option never clears the type; only
                // checking another option changes it.
                if (value)
                    this.ConcordanceCompareType = ConcordanceCompareType.AllCombinations;
            }
        }

        public bool CompareSelectedSamples
        {
            get => this.ConcordanceCompareType == ConcordanceCompareType.SelectedSamples;
            set
            {
                if (value)
                    this.ConcordanceCompareType = ConcordanceCompareType.SelectedSamples;
            }
        }

        public bool CompareToReference
        {
            get => this.ConcordanceCompareType == ConcordanceCompareType.ToReference;
            set
            {
                if (value)
                {
                    // Reference comparisons always switch to the table view; picking a
                    // non-reference type afterwards leaves the view type as it is.
                    this.ConcordanceCompareType = ConcordanceCompareType.ToReference;
                    this.ConcordanceViewType = ConcordanceViewType.Table;
                }
            }
        }

        public bool CompareSelectedSamplesToReference
        {
            get => this.ConcordanceCompareType == ConcordanceCompareType.SelectedSamplesToReference;
            set
            {
                if (value)
                {
                    this.ConcordanceCompareType = ConcordanceCompareType.SelectedSamplesToReference;
                    this.ConcordanceViewType = ConcordanceViewType.Table;
                }
            }
        }

        public SNPComparisonMode SNPMode
        {
            get => this._snpMode;
            set
            {
                this.SetField(ref this._snpMode, value);
                // Notifies all three bools so exactly one reports true after any mode change.
                this.OnPropertyChanged(nameof(this.CompareSignatureSNPs), nameof(this.CompareAllSNPs), nameof(this.CompareTableSNPs));
            }
        }

        public bool CompareSignatureSNPs
        {
            get
            {
                return _snpMode == SNPComparisonMode.SignatureSNPs;
            }
            set
            {
                if (value)
                    this.SNPMode = SNPComparisonMode.SignatureSNPs;
            }
        }

        public bool CompareAllSNPs
        {
            get
            {
                return _snpMode == SNPComparisonMode.AllSNPs;
            }
            set
            {
                if (value)
                    this.SNPMode = SNPComparisonMode.AllSNPs;
            }
        }

        public bool CompareTableSNPs
        {
            get
            {
                return _snpMode == SNPComparisonMode.SNPsFromCurrentTable;
            }
            set
            {
                if (value)
                    this.SNPMode = SNPComparisonMode.SNPsFromCurrentTable;
            }
        }

        public string ReferenceFile
        {
            get => this._referenceFile;
            set => this.SetField(ref this._referenceFile, value);
        }

        /// <summary>
        /// A dialog-only flag that is not copied into or out of ConcordanceSettings.
        /// </summary>
        public bool HasSignatureSNPs
        {
            get => this._hasSignatureSNPs;
            set => this.SetField(ref this._hasSignatureSNPs, value);
        }

        public double LowThreshold
        {
            get => this._lowThreshold;
            set => this.SetField(ref this._lowThreshold, value);
        }

        public double HighThreshold
        {
            get => this._highThreshold;
            set => this.SetField(ref this._highThreshold, value);
        }

        public Color LowColor
        {
            get => this._lowColor;
            set => this.SetField(ref this._lowColor, value);
        }

        public Color MiddleColor
        {
            get => this._middleColor;
            set => this.SetField(ref this._middleColor, value);
        }

        public Color HighColor
        {
            get => this._highColor;
            set => this.SetField(ref this._highColor, value);
        }

        public ConcordanceViewType ConcordanceViewType
        {
            get => this._concordanceViewType;
            set => this.SetField(ref this._concordanceViewType, value);
        }
    }
}
