/*
 * A search suggestion that points at a chromosome and location, with a tooltip built from its
 * category, its position (for annotations only) and its display text.
 */
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.VM;
using System;
using System.Text;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVSuggestionResultVM : SuggestionResultVM
    {
        public string ChrShortname { get; }

        public GenomicLocation Location { get; }

        public bool IsAnnotation { get; }

        /// <summary>
        /// Example: short name "7" gives "chr7".
        /// </summary>
        public string ChrFullName => "chr" + ChrShortname;

        public WGVSuggestionResultVM(string displayText, string category, string chrShortname, GenomicLocation location, bool isAnnotation) : base(displayText, category)
        {
            ChrShortname = chrShortname;
            Location = location;
            IsAnnotation = isAnnotation;
        }

        /// <summary>
        /// Example: category "Genes", an annotation spanning 1000 to 2000 on short name "7", and
        /// display text "X" give three lines: "Genes", "chr7: 1000 - 2000" and "X". A
        /// non-annotation omits the middle line, and an empty category omits the first.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                StringBuilder buffer = new StringBuilder();
                if (!String.IsNullOrEmpty(Category))
                {
                    buffer.AppendLine(Category);
                }

                if (IsAnnotation)
                {
                    buffer.AppendLine($"chr{ChrShortname}: {Location.Start} - {Location.Stop}");
                }
                buffer.Append(DisplayText);

                return buffer.ToString();
            }
        }
    }
}
