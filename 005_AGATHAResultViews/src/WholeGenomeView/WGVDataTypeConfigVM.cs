/*
 * Holds an editable copy of one data type's display settings for a settings dialog: visibility,
 * auto-scaling, Y range, graph height, two colours, frozen state and percentage mode. The
 * constructor copies the current values from the WGVDataTypeVM, and edits stay here until
 * ApplySettings writes them back. Validate returns the first error it finds, checking the range
 * editor before the height editor. DefaultCommand replaces every edited value with
 * WGVDefaultSettings values looked up by the data type's name.
 */
using AGATHA_ResultViews.WholeGenomeView.Lib.VM;
using System.Collections.Generic;
using Color = System.Windows.Media.Color;

namespace AGATHA_ResultViews.WholeGenomeView {
	public class WGVDataTypeConfigVM : AGATHA_Resources.BaseVM, IWGVDataTypeConfigVM {
		public WGVDataTypeConfigVM(WGVDataTypeVM dataType) {
			_dataType = dataType;

			_isVisible = dataType.IsVisible;
			_autoScale = dataType.AutoScale;
			RangeY = new Scaling.ScaleSettingDialog.GraphRangeVM(dataType.RangeY);
			LabelY = "Y";
			DefaultCommand = new AGATHA_Resources.GenericCommand(() => ResetToDefault());
			GraphHeight = new DoubleTextBoxVM(dataType.Height, dataType.MinHeight, dataType.MaxHeight);
#pragma warning disable CA2214 // Do not call overridable methods in constructors
			_selectedColor1 = dataType.DataTypeColor1;
			_selectedColor2 = dataType.DataTypeColor2;
#pragma warning restore CA2214 // Do not call overridable methods in constructors
			_isFrozen = dataType.IsFrozen;
			HasRangeY = dataType.DrawScaleY;

			Colors = dataType.Colors;

			_usePercentage = dataType.UsePercentage;
			CanUsePercentage = dataType.CanUsePercentage;
		}

		private void ResetToDefault() {
			// Values are set through the properties so bound controls get change notices.
			GraphHeight.Value = WGVDefaultSettings.GetDataTypeHeight(_dataType.DataTypeName).ToString();
			RangeY.SetRange(WGVDefaultSettings.GetDataTypeRangeY(_dataType.DataTypeName));
			IsVisible = WGVDefaultSettings.GetDataTypeIsVisible(_dataType.DataTypeName);
			SelectedColor1 = WGVDefaultSettings.GetDataTypeColor1(_dataType.DataTypeName);
			SelectedColor2 = WGVDefaultSettings.GetDataTypeColor2(_dataType.DataTypeName);
			// AutoScale is reset before UsePercentage, so the percentage setter below sees the
			// default scaling mode when deciding whether to replace the range.
			AutoScale = WGVDefaultSettings.GetDataTypeAutoScale(_dataType.DataTypeName);
			IsFrozen = WGVDefaultSettings.GetDataTypeIsFrozen(_dataType.DataTypeName);
			UsePercentage = WGVDefaultSettings.GetDataTypeUsePercentage(_dataType.DataTypeName);
		}

		private Color _selectedColor1;
		public Color SelectedColor1 {
			get => _selectedColor1;
			set => this.SetField(ref _selectedColor1, value);
		}

		private Color _selectedColor2;
		public Color SelectedColor2 {
			get => _selectedColor2;
			set => this.SetField(ref _selectedColor2, value);
		}

		public string Color1Title => _dataType.Color1Name;
		public string Color2Title => _dataType.Color2Name;
		public bool HasColor2 => _dataType.HasColor2;

		public IReadOnlyList<Color> Colors { get; private set; }

		private bool _isVisible;
		public bool IsVisible {
			get => _isVisible;
			set => this.SetField(ref _isVisible, value);
		}

		private bool _isFrozen;
		public bool IsFrozen {
			get => _isFrozen;
			set => this.SetField(ref _isFrozen, value);
		}

		private bool _autoScale;
		public bool AutoScale {
			get => _autoScale;
			set => this.SetField(ref _autoScale, value);
		}

		/// <summary>
		/// Holds the manual Y range that percentage mode replaced, so turning percentage off can
		/// restore it.
		/// </summary>
		private Graph.GraphRange _prevRange;
		private bool _hasPrevRange;
		private bool _usePercentage;
		public bool UsePercentage {
			get => _usePercentage;
			set {
				if (_usePercentage == value)
					return;

				_usePercentage = value;
				// With manual scaling, turning percentage on saves the current range and fixes it
				// at 0 to 100; with auto-scaling the range is left alone.
				if (value) {
					if (!AutoScale) {
						_prevRange = RangeY.GetRange();
						_hasPrevRange = true;
						RangeY.SetRange(new Graph.GraphRange(0, 100));
					}
				}
				else {
					// The saved range comes back only if one was saved and scaling is still
					// manual.
					if (!AutoScale && _hasPrevRange)
						RangeY.SetRange(_prevRange);
				}

				// Raised only on a real change, because equal values return early.
				OnPropertyChanged();
			}
		}

		public bool CanUsePercentage { get; private set; }

		public bool HasRangeY { get; private set; }
		public Scaling.ScaleSettingDialog.GraphRangeVM RangeY { get; private set; }

		public string LabelY { get; private set; }

		public DoubleTextBoxVM GraphHeight { get; private set; }

		public System.Windows.Input.ICommand DefaultCommand { get; private set; }

		private readonly WGVDataTypeVM _dataType;

		public bool Validate(out string error) {
			error = null;
			if (!string.IsNullOrEmpty(RangeY.ErrorMessage)) {
				error = RangeY.ErrorMessage;
				return false;
			}
			if (!string.IsNullOrEmpty(GraphHeight.Error)) {
				error = GraphHeight.Error;
				return false;
			}
			return true;
		}

		public void ApplySettings() {
			// A null height leaves the stored height as it is; every other setting is written back
			// unchanged, whether or not Validate was called.
			var height = GraphHeight.GetDoubleValue();
			if (height != null)
				_dataType.Height = (double)height;

			_dataType.AutoScale = AutoScale;
			_dataType.CustomRangeY = RangeY.GetRange();
			_dataType.IsVisible = IsVisible;
			_dataType.DataTypeColor1 = SelectedColor1;
			_dataType.DataTypeColor2 = SelectedColor2;
			_dataType.IsFrozen = IsFrozen;
			_dataType.UsePercentage = UsePercentage;
		}
	}
}
