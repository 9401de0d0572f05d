using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation;

/// <summary>
/// This is the list of annotation
/// </summary>
public class WGVAnnotationCollection
{
    /// <summary>
    /// The list of annotations
    /// </summary>
    public IList<WGVAnnotation> Annotations { get; }

    /// <summary>
    /// The table name from which the annotations are retrieved
    /// </summary>
    public string AnnotationTableName { get; }

    /// <summary>
    /// Starts with an empty list that callers fill.
    /// </summary>
    public WGVAnnotationCollection(string annotationTableName)
    {
        this.AnnotationTableName = annotationTableName;
        this.Annotations = new List<WGVAnnotation>();
    }
}
