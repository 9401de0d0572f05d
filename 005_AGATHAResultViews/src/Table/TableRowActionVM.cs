/*
 * Context-menu actions for table rows. Each action holds a label and optional data, and the label
 * constants double as the values callers compare ActionString against. Only Set User Color gets
 * children: an Import File entry, then one entry for each supported color other than white.
 * HyperLinkTableRowAction adds no behavior, only a distinct type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DataAccess;

namespace AGATHA_ResultViews.Table
{
    public class TableRowAction
    {
        public const string CopyCell = "Copy Selected Cell(s)";
        public const string CopyRow = "Copy Selected Row(s)";
        public const string SetUserColor = "Set User Color";
        public const string RemoveUserColor = "Remove User Color";
        public const string ImportUserColors = "Import File ...";
        public const string AddToSNPList = "Add Selected ProbeSet(s) to ProbeSet List";
        public const string AddToMyRecommendedList = "Add Selected ProbeSet(s) to Custom MyRecommended List";
        public const string RemoveFromSNPList = "Remove Selected ProbeSet(s) from ProbeSet List"; 
        public const string NavigateToGenomeDb = "Navigate to Genome DB";

        public List<TableRowSubAction> Children { get; private set; }
        public string ActionString { get; private set; }
        public object Data { get; private set; }

       /// <summary>
       /// Lazily yields the submenu: import entry first, then the colors in SupportedColors order.
       /// </summary>
       private static IEnumerable<TableRowSubAction> SubMenuItems()
        {
            yield return new TableRowSubAction(ImportUserColors, Colors.Transparent.ToString(), null);
            for (int i = 0; i < Utils.SupportedColors.Count(); i++)
            {
                if (!Utils.SupportedColors[i].Equals(Colors.White))
                {
                    // The label is the color's name from ColorTranslator, while ItemColor keeps
                    // the color's string form used for the swatch.
                    yield return new TableRowSubAction(System.Drawing.ColorTranslator.FromHtml(Utils.SupportedColors[i].ToString()).Name, Utils.SupportedColors[i].ToString(), null);
                }
            }
        }

        public TableRowAction(string action, object data = null)
        {
            // Every other action keeps an empty list, never null.
            Children = new List<TableRowSubAction>(0);
            this.ActionString = action;
            this.Data = data;

            if (action.Equals(SetUserColor))
            {
                Children = new List<TableRowSubAction>(SubMenuItems());
            }
        }
    }

    public class TableRowSubAction
    {
        public string ActionString { get; private set; }
        public object Data { get; private set; }
        public string ItemColor { get; private set; }
        public string ForegroundColor { get; private set; }


        /// <summary>
        /// Gives white text for the listed dark named colors and black for any other string.
        /// </summary>
        private static string GetForegroundColor(string itemColor)
        {
            switch (itemColor)
            {
                case "Black":
                case "Brown":
                case "Red":
                case "Green":
                case "Blue":
                case "Gray":
                case "RoyalBlue":
                case "Purple":
                    return "White";
                default:
                    return "Black";
            }
        }

        public TableRowSubAction(string action, string itemColor, object data = null)
        {
            this.ActionString = action;
            this.ItemColor = itemColor;
            this.Data = data;
            // The label is matched, not itemColor; for color entries the label is the color name,
            // so "Red" gets "White", while "Import File ..." matches no case and gets "Black".
            this.ForegroundColor = GetForegroundColor(action);
        }
    }

    public class HyperLinkTableRowAction : TableRowAction
    {
        public HyperLinkTableRowAction(string action, object data = null) : base(action, data)
        {
        }
    }
}
