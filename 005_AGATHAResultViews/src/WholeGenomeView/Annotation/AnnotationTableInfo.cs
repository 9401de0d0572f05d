using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation;

/// <summary>
/// Describes which table and columns an annotation track is read from.
/// </summary>
public class AnnotationTableInfo
{
    /// <summary>
    /// The table name from which the annotation is retrieved
    /// </summary>
    public string TableName { get; set; }

    /// <summary>
    /// The name of the id column of the annotation
    /// </summary>
    public string IdColumn { get; set; }

    /// <summary>
    /// The name of the column which contains the start position of the annotation on the genome
    /// </summary>
    public string StartCol { get; set; }

    /// <summary>
    /// The name of the column which contains the stop position of the annotation on the genome
    /// </summary>
    public string StopCol { get; set; }

    /// <summary>
    /// The name of the column which contains the chromosome of the annotation on the genome
    /// </summary>
    public string ChrCol { get; set; }

    /// <summary>
    /// The name of the column which contains the name of the annotation
    /// </summary>
    public string NameCol { get; set; }

    /// <summary>
    /// The other columns which are required to display the annotation
    /// </summary>
    public IList<string> OtherCols { get; }
        
    /// <summary>
    /// Sets the table and position columns; the id and name columns are left to be set separately.
    /// </summary>
    public AnnotationTableInfo(string tableName, string startCol, string stopCol, string chrCol)
        : this()
    {
        this.TableName = tableName;
        this.StartCol = startCol;
        this.StopCol = stopCol;
        this.ChrCol = chrCol;
    }

    public AnnotationTableInfo()
    {
        this.OtherCols = new List<string>();
    }
}
