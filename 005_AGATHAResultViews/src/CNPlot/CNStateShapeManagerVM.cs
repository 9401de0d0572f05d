/*
 * Maps copy-number groups to plot shapes, returned as indexes into the base Shapes array. A name
 * starting with "NoCall" gets the X mark, and names "0" through "4" each get one fixed shape. Any
 * other name cycles through the shapes left over once those six are excluded.
 */
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.ShapeManager;
using System;
using System.Linq;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNStateShapeManagerVM : ShapeManagerVM
    {
        public CNStateShapeManagerVM(GroupManagerVM groupManager) : base(groupManager)
        {
        }

        protected CNStateShapeManagerVM(GroupManagerVM groupManager, GraphShape[] shapes)
            : base(groupManager, shapes)
        {
        }

        protected override int GetShapeIndex(CustomGroup group)
        {
            // A null group or a negative GroupIndex returns that negative value before the name is
            // read.
            int index = group?.GroupIndex ?? -1;
            if (index < 0)
                return index;

            string groupName = group.GroupName;
            GraphShape[] exact = new[]
            {
                GraphShape.XMark,
                GraphShape.Diamond,
                GraphShape.UpsideDown_Triangle,
                GraphShape.Circle,
                GraphShape.Triangle,
                GraphShape.Rect
            };

            //Specific for CN States
            if (groupName.StartsWith("NoCall"))
                return Array.IndexOf(Shapes, GraphShape.XMark);
            switch (groupName)
            {
                case "0":
                    // Array.IndexOf gives -1 when the chosen shape is not present in Shapes.
                    return Array.IndexOf(Shapes, GraphShape.Diamond);
                case "1":
                    return Array.IndexOf(Shapes, GraphShape.UpsideDown_Triangle);
                case "2":
                    return Array.IndexOf(Shapes, GraphShape.Circle);
                case "3":
                    return Array.IndexOf(Shapes, GraphShape.Triangle);
                case "4":
                    return Array.IndexOf(Shapes, GraphShape.Rect);
                default:
                    // For example, with 3 leftover shapes and a GroupIndex of 7, 7 % 3 = 1 selects
                    // the second leftover shape. If Shapes holds only reserved shapes, rest is
                    // empty and the modulo throws DivideByZeroException.
                    var rest = Shapes.Where(val => !exact.Contains(val)).ToArray();
                    return Array.IndexOf(Shapes, rest[index % rest.Length]);
            }
        }
    }
}
