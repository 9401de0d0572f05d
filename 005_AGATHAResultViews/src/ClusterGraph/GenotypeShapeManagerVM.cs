/*
 * Keeps a map from group name to shape and rebuilds it whenever the group manager reports a change
 * to Groups. Groups named in the fixed table get their listed shape first. Each remaining group
 * then takes the first entry of the base class's Shapes not yet used. The base class asks for a
 * group's shape through GetShapeIndex, which turns the stored shape back into its position in
 * Shapes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.ShapeManager;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class GenotypeShapeManagerVM : ShapeManagerVM
    {
        /// <summary>
        /// Several names share one shape, e.g. A and AA both map to Triangle, so a shape here is
        /// not unique to one group.
        /// </summary>
        private static readonly Dictionary<string, GraphShape> PredefinedShapes;
        private readonly Dictionary<string, GraphShape> _currentAssignments;

        static GenotypeShapeManagerVM()
        {
            PredefinedShapes = new Dictionary<string, GraphShape>
            {
                { "A", GraphShape.Triangle },
                { "AA", GraphShape.Triangle },
                { "AB", GraphShape.Circle },
                { "B", GraphShape.UpsideDown_Triangle },
                { "BB", GraphShape.UpsideDown_Triangle },
                { "NoCall", GraphShape.Rect },
                { "NoCall_1", GraphShape.Rect },
                { "OTV", GraphShape.PlusSign },
                { "OTV_1", GraphShape.PlusSign },
                { "ZeroCN", GraphShape.Diamond }
            };
        }

        public GenotypeShapeManagerVM(GroupManagerVM groupManager) : base(groupManager)
        {
            _currentAssignments = new Dictionary<string, GraphShape>();
            groupManager.PropertyChanged += GroupManagerOnPropertyChanged;
            // Builds the map at once, so shape lookups work before any Groups change is raised.
            UpdateAssignments();
        }

        private void GroupManagerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(GroupManager.Groups))
            {
                UpdateAssignments();
            }
        }

        [SuppressMessage("ReSharper", "ForCanBeConvertedToForeach")]
        private void UpdateAssignments()
        {
            // With no groups the previous map is kept as it is rather than emptied.
            if (!GroupManager.Groups.Any())
            {
                return;
            }

            // Clearing first is needed because AssignShape uses Add, which throws
            // ArgumentException on a name already present. A repeated name within the predefined
            // groups would throw the same way.
            _currentAssignments.Clear();
            // Predefined shapes go in first, so the pass below treats them as taken.
            AssignPredefinedShapes(GroupManager.Groups);
            AssignRestWithShapeReuse(GroupManager.Groups);
        }

        private void AssignPredefinedShapes(IEnumerable<CustomGroup> groups)
        {
            foreach (CustomGroup g in groups.Where(HasPredefinedShape))
            {
                AssignShape(g, PredefinedShapes[g.GroupName]);
            }
        }

        private static bool HasPredefinedShape(CustomGroup g)
        {
            return PredefinedShapes.ContainsKey(g.GroupName);
        }

        private void AssignRestWithShapeReuse(IEnumerable<CustomGroup> groups)
        {
            int currentIndex = 0;
            foreach (CustomGroup g in groups.Where(HasNoShapeAssignmentYet))
            {
                while (IsShapeIndexAlreadyAssigned(currentIndex)) currentIndex++;
                // currentIndex is not advanced here, but on the next group the skip loop finds
                // this shape taken and moves on. Example: if Shapes begins Triangle, Circle and
                // Triangle is already used, the first leftover group gets Circle. Once every entry
                // is taken, the index runs past the end of Shapes and throws.
                AssignShape(g, Shapes[currentIndex]);
            }
        }

        private bool HasNoShapeAssignmentYet(CustomGroup g)
        {
            return !_currentAssignments.ContainsKey(g.GroupName);
        }

        private bool IsShapeIndexAlreadyAssigned(int currentIndex)
        {
            return _currentAssignments.ContainsValue(Shapes[currentIndex]);
        }

        private void AssignShape(CustomGroup group, GraphShape shape)
        {
            _currentAssignments.Add(group.GroupName, shape);
        }

        protected override int GetShapeIndex(CustomGroup @group)
        {
            // A name not in the map throws KeyNotFoundException. A stored shape absent from Shapes
            // yields -1.
            return Array.IndexOf(Shapes, _currentAssignments[group.GroupName]);
        }
    }
}
