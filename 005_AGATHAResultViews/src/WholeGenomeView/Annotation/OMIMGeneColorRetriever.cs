/*
 * Sets each annotation's ColorIndex from an integer map-key column in its row, using the key as an
 * index into a six-color palette returned through the out parameter. GetMapColKey names that
 * column, so a subclass reuses the whole logic by overriding only the column name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation;

/// <summary>
/// Assigns annotation colors from the phenotype map key column
/// </summary>
public class OMIMGeneColorRetriever : IWGVAnnotationColorRetriever
{
    protected readonly Color[] _omimColors;

    public OMIMGeneColorRetriever() 
    {
        this._omimColors = new Color[6];
        this._omimColors[0] = Color.FromRgb(190, 190, 190);
        this._omimColors[1] = Color.FromRgb(169, 194, 169);
        this._omimColors[2] = Color.FromRgb(102, 150, 102);
        this._omimColors[3] = Color.FromRgb(0, 80, 0);
        this._omimColors[4] = Color.FromRgb(105, 50, 155);
        this._omimColors[5] = Colors.DimGray;
    }

    /// <summary>
    /// The name returned here is matched against the column names ignoring case.
    /// </summary>
    protected virtual string GetMapColKey()
    {
        return "max_pheno_map_key";
    }


    /// <inheritdoc />
    public void UpdateAnnotationColors(IList<WGVAnnotation> annotations, IList<ITableColumn> annotationColumns, Color color1, Color color2, out Color[] colors)
    {
        colors = _omimColors;

        // With no columns the palette is still returned, but existing ColorIndex values are left
        // unchanged.
        if (annotationColumns == null || annotationColumns.Count == 0)
        {
            return;
        }

        var mapCol = annotationColumns.FirstOrDefault(column => string.Equals(column.Name, this.GetMapColKey(), System.StringComparison.InvariantCultureIgnoreCase)) as IConverterTableColumn;

        // A missing column, or one that is not an IConverterTableColumn, resets every annotation
        // to index 0.
        if (mapCol == null)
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
            if (mapCol.TryGetValue<int>(row, out var mapKey))
            {
                // Keys above the last palette index are clamped to it, so with six colors a key of
                // 9 becomes 5; a value that cannot be read as int becomes 0.
                if (mapKey > this._omimColors.Length - 1)
                {
                    mapKey = this._omimColors.Length - 1;
                }
            }
            else
            {
                mapKey = 0;
            }
            anno.ColorIndex = mapKey;
        }
    }
}
