/*
 * Sets each annotation's ColorIndex from its gain and loss column values, indexing a fixed
 * four-color palette that is also returned through the out parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation;

/// <summary>
/// Assigns annotation colors from the gain and loss columns
/// </summary>
public class DGVColorRetriever : IWGVAnnotationColorRetriever
{
    private readonly Color[] DGVColors;

    private readonly Color _noGainNoLossColor = Colors.Gray;
    private readonly Color _gainColor = Colors.Blue;
    private readonly Color _lossColor = Colors.Red;
    private readonly Color _gainLossColor = Colors.Purple;


    public DGVColorRetriever()
    {
        // The array order fixes what each index means: 0 neither, 1 gain, 2 loss, 3 both; the
        // indices set below depend on it.
        this.DGVColors = new[] {this._noGainNoLossColor, this._gainColor, this._lossColor, this._gainLossColor};
    }

    /// <inheritdoc />
    public void UpdateAnnotationColors(IList<WGVAnnotation> annotations, IList<ITableColumn> annotationColumns, Color color1, Color color2, out Color[] colors)
    {
        colors = this.DGVColors;

        // With no columns the palette is still returned, but existing ColorIndex values are left
        // unchanged.
        if (annotationColumns == null || annotationColumns.Count == 0)
        {
            return;
        }

        var gainCol = annotationColumns.FirstOrDefault(column => string.Equals(column.Name, "gain", System.StringComparison.InvariantCultureIgnoreCase)) as IConverterTableColumn;
        var lossCol = annotationColumns.FirstOrDefault(column => string.Equals(column.Name, "loss", System.StringComparison.InvariantCultureIgnoreCase)) as IConverterTableColumn;

        // If either column is absent or is not an IConverterTableColumn, every annotation falls
        // back to index 0.
        if (gainCol == null || lossCol == null)
        {
            foreach (var anno in annotations)
            {
                anno.ColorIndex = 0;
            }
            return;
        }

        foreach (var anno in annotations)
        {
            var row = anno.Row;
            // A missing, unreadable or non-positive value counts as no gain or loss; for example
            // gain 2 and loss 0 give index 1, gain 1 and loss 3 give index 3.
            var gainValue = gainCol.TryGetValue<int>(row, out var gain) && gain > 0;
            var lossValue = lossCol.TryGetValue<int>(row, out var loss) && loss > 0;
            if (gainValue)
            {
                anno.ColorIndex = lossValue ? 3 : 1;
            }
            else
            {
                anno.ColorIndex = lossValue ? 2 : 0;
            }
        }
    }
}
