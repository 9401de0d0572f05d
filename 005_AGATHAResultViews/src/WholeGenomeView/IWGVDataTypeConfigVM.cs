/*
 * Declares the settings view model for one whole-genome-view data type. It covers visibility,
 * freezing, graph height, and a Y range with auto-scale. It also holds up to two colors with
 * titles and a percentage option. HasColor2, HasRangeY and CanUsePercentage show which of these
 * settings apply. Validate returns a bool and passes its message out through error, and
 * ApplySettings applies the chosen values.
 */
using static AGATHA_ResultViews.Scaling.ScaleSettingDialog;
using AGATHA_ResultViews.WholeGenomeView.Lib.VM;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace AGATHA_ResultViews.WholeGenomeView {
    public interface IWGVDataTypeConfigVM {
        bool AutoScale { get; set; }
        bool CanUsePercentage { get; }
        string Color1Title { get; }
        string Color2Title { get; }
        IReadOnlyList<Color> Colors { get; }
        
        ICommand DefaultCommand { get; }

        DoubleTextBoxVM GraphHeight { get; }

        bool HasColor2 { get; }
        
        bool HasRangeY { get; }
        
        bool IsFrozen { get; set; }
        
        bool IsVisible { get; set; }
        
        string LabelY { get; }
        GraphRangeVM RangeY { get; }

        Color SelectedColor1 { get; set; }

        Color SelectedColor2 { get; set; }

        bool UsePercentage { get; set; }

        void ApplySettings();
        bool Validate(out string error);
    }
}
