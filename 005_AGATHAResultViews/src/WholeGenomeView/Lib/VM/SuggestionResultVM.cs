/*
 * Holds one suggestion's display text and an optional category.
 */
using AGATHA_Resources;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.VM
{
    public class SuggestionResultVM : BaseVM
    {
        public string DisplayText { get; private set; }
        public string Category { get; private set; }

        public SuggestionResultVM(string displayText, string category)
        {
            DisplayText = displayText;
            Category = category;
        }

        public virtual string ToolTip
        {
            get
            {
                // The category goes on its own line above the text. With category "Gene" and text
                // "ABC1", the tooltip is "Gene \nABC1".
                if (string.IsNullOrEmpty(Category))
                    return DisplayText;
                return Category + " \n" + DisplayText;
            }
        }
    }
}
