using DataAccess.Interfaces;
using AGATHA_ResultViews.WholeGenomeView.Lib;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation;

/// <summary>
/// The annotation to be displayed in WGV
/// </summary>
public class WGVAnnotation
{
    /// <summary>
    /// Chromosomal-position of this annotation
    /// </summary>
    public GenomicLocation Location { get; }

    /// <summary>
    /// WGV-position of this annotation
    /// The annotation of the chromosome contains the gap between chromosomes.
    /// </summary>
    public GenomicLocation WGVLocation { get; set; }

    /// <summary>
    /// The name to display
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Source row, used by colour retrievers to read values for this annotation.
    /// </summary>
    public ITableRow Row { get; }
        
    public int ChrKey { get; }

    /// <summary>
    /// The index of the annotation color of the WGV view.
    /// The represented color is determined in the <see cref="IWGVAnnotationColorRetriever"/> interface.
    /// </summary>
    public int ColorIndex { get; set; }

    /// <summary>
    /// Whether the annotation is selected on the view or not.
    /// </summary>
    public bool IsSelected { get; set; }

    /// <summary>
    /// returns an annotation with the required information
    /// </summary>
    public WGVAnnotation(ITableRow row, string displayName, GenomicLocation location, int chrKey)
    {
        this.Row = row;
        this.DisplayName = displayName;
        this.Location = location;
        this.ChrKey = chrKey;
    }
}
