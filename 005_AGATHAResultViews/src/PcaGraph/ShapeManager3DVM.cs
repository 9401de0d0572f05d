/*
 * Specializes the shape manager for 3D graphs by passing the group manager and exactly five shapes
 * to the base: box, sphere, pipe, pyramid and arrow.
 */
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.ShapeManager;

namespace AGATHA_ResultViews.PcaGraph
{
    using Shape = ShapeManager.GraphShape;

    public class ShapeManager3DVm : ShapeManagerVM
    {
        public ShapeManager3DVm(GroupManagerVM groupManager) : 
            base(groupManager, new[] { Shape.Box, Shape.Sphere, Shape.Pipe, Shape.Pyramid, Shape.Arrow })
        {
        }
    }
}
