/*
 * Colours each row through a string retriever: "Yes" gives green, "No" blue, and any other value,
 * or a row the retriever cannot read, the invalid colour. Legend groups go through the same
 * mapping by their name, so a legend entry and its points share one colour. Update only rebuilds
 * the groups from the rows, and this manager has no settings to save or restore.
 */
using System.Collections.Generic;
using System.Windows.Media;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// Colours the CN plot's samples by their reference normal flag ("Yes" or "No"), read from the
    /// current region's calls.
    /// </summary>
    public class CNReferenceNormalColorManagerVM : GroupColorManagerVM
    {
        private readonly IValueRetriever<string> _referenceNormalRetriever;

        public CNReferenceNormalColorManagerVM(GroupManagerVM groupManager, IValueRetriever<string> referenceNormalRetriever) : base(groupManager, null)
        {
            _referenceNormalRetriever = referenceNormalRetriever;
        }

        protected override void GetRgb(RowVM item, out byte r, out byte g, out byte b)
        {
            // A failed lookup falls back to the invalid colour rather than to any group's colour.
            Color color = _referenceNormalRetriever.TryGetValue(item, out string referenceNormal) ? GetColorForReferenceNormal(referenceNormal) : ColorManagerVM.InvalidColor;
            r = color.R;
            g = color.G;
            b = color.B;
        }

        public override Color GetColor(CustomGroup group)
        {
            // A group named "Yes" is green like the points whose value is "Yes"; any other group
            // name gets the invalid colour.
            return GetColorForReferenceNormal(group.GroupName);
        }

        private static Color GetColorForReferenceNormal(string referenceNormal)
        {
            switch (referenceNormal)
            {
                case "Yes":
                    return Colors.Green;
                case "No":
                    return Colors.Blue;
                default:
                    return ColorManagerVM.InvalidColor;
            }
        }

        public override void Update(List<RowVM> collection)
        {
            GroupManager.UpdateGroups(collection);
        }

        public override string GetSettings()
        {
            return null;
        }

        public override void ApplySettings(string settings)
        {
        }
    }
}
