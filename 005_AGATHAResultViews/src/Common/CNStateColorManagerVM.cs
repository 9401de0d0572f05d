/*
 * Colors rows and groups by the state string each one carries, using one fixed state-to-color
 * table. A row's state comes from the supplied retriever, while a group's state is its name, so
 * both paths share the same lookup. Grouping is left to the group manager, and nothing is saved or
 * restored as settings.
 */
using System.Collections.Generic;
using System.Windows.Media;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Common
{
    public class CNStateColorManagerVM : GroupColorManagerVM
    {
        private readonly IValueRetriever<string> _cnStateRetriever;

        public CNStateColorManagerVM(GroupManagerVM groupManager, IValueRetriever<string> cnStateRetriever) : base(groupManager, null)
        {
            _cnStateRetriever = cnStateRetriever;
        }
       

        protected override void GetRgb(RowVM item, out byte r, out byte g, out byte b)
        {
            // A row for which the retriever returns no state gets InvalidColor.
            Color color = _cnStateRetriever.TryGetValue(item, out string cnState) ? GetColorForCNState(cnState) : ColorManagerVM.InvalidColor;
            r = color.R;
            g = color.G;
            b = color.B;
        }

        public override Color GetColor(CustomGroup group)
        {
            return GetColorForCNState(group.GroupName);
        }

        /// <summary>
        /// The match is exact and case-sensitive. Only "0" through "5", "NoCall" and "N/A" have
        /// colors, so states such as "6" or "nocall" fall to InvalidColor.
        /// </summary>
        private static Color GetColorForCNState(string cnState)
        {
            switch (cnState)
            {
                case "0":
                {
                    return Colors.Red;
                }

                case "1":
                {
                    return Colors.Gold;
                }

                case "2":
                {
                    return Colors.Blue;
                }

                case "3":
                {
                    return Colors.Cyan;
                }

                case "NoCall":
                {
                    return Colors.DarkGray;
                }

                case "4": 
                {
                    return Colors.LightGray;
                }

                case "5":
                {
                    return Colors.DarkGreen;
                }

                case "N/A":
                {
                    return Colors.Brown;
                }

                default:
                    return ColorManagerVM.InvalidColor;
            }
        }

        /// <summary>
        /// This only regroups the rows. Row colors are worked out per item through GetRgb.
        /// </summary>
        public override void Update(List<RowVM> collection)
        {
            GroupManager.UpdateGroups(collection);
        }

        /// <summary>
        /// The table is fixed, so there is nothing to persist: this returns null, and ApplySettings
        /// ignores its input.
        /// </summary>
        public override string GetSettings()
        {
            return null;
        }

        public override void ApplySettings(string settings)
        {
            
        }
    }
}
