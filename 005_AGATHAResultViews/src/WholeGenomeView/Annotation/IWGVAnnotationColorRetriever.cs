/*
 * Produces annotation colors from the annotations, their columns and two base colors, and returns
 * the result through an out array.
 */
using DataAccess.Interfaces;
using System.Collections.Generic;
using System.Windows.Media;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation {
    public interface IWGVAnnotationColorRetriever {
        void UpdateAnnotationColors(IList<WGVAnnotation> annotations, IList<ITableColumn> annotationColumns, Color color1, Color color2, out Color[] colors);
    }
}
