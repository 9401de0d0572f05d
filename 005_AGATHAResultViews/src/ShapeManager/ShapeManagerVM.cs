/*
 * Picks a plot marker shape for a row or group by taking the group index modulo the length of the
 * shape list, which has twelve shapes by default. Rows with no group manager or no group get
 * InvalidShape.
 */
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.ShapeManager {
  public class ShapeManagerVM : AGATHA_Resources.BaseVM {

    protected readonly GraphShape[] Shapes;
    protected readonly GraphShape InvalidShape = GraphShape.XMark;

    public ShapeManagerVM(GroupManagerVM groupManager)
      : this(groupManager, new[] {
        GraphShape.Triangle,
        GraphShape.Circle,
        GraphShape.UpsideDown_Triangle,
        GraphShape.PlusSign,
        GraphShape.Rect,
        GraphShape.HourGlass,
        GraphShape.MShape,
        GraphShape.Diamond,
        GraphShape.Pentagon,
        GraphShape.XMark,
        GraphShape.Heart,
        GraphShape.Hexagon
      }) {}

    protected ShapeManagerVM(GroupManagerVM groupManager, GraphShape[] shapes) {
      GroupManager = groupManager;
      Shapes = shapes;
    }

    public GroupManagerVM GroupManager { get; }

    public GraphShape GetShape(RowVM item) {
      return GetShape(GetGroup(item));
    }

    private CustomGroup GetGroup(RowVM item) {
      return GroupManager?.GetGroup(item);
    }

    public GraphShape GetShape(CustomGroup group) {
      int index = GetShapeIndex(group);
      return index < 0 ? InvalidShape : Shapes[index];
    }

    protected virtual int GetShapeIndex(CustomGroup group) {
      // A null group, including one returned when GroupManager is null, yields -1 and so XMark;
      // with the default list, group index 14 gives 14 % 12 = 2, which is UpsideDown_Triangle.
      int groupIndex = group?.GroupIndex ?? -1;
      if (groupIndex < 0)
        return groupIndex;
      return groupIndex % Shapes.Length;
    }
  }
}
