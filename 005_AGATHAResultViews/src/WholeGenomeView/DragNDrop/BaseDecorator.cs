using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.WholeGenomeView.DragNDrop
{
	/// <summary>
	/// Base class for interaction logic of decorators that show drag-drop adorners
	/// </summary>
	public abstract class BaseDecorator : Decorator
	{
		/// <summary>
		/// Returns the decorated element, the one that is being dragged.
		/// </summary>
		protected UIElement DecoratedUIElement
		{
			get
			{
                // Nested decorators are unwrapped recursively, so the innermost non-decorator
                // child is returned.
                if(Child is BaseDecorator)
                {
					return ((BaseDecorator)Child).DecoratedUIElement;
                }

                else
                {
					return Child;
                }
				
			}
		}
    }
}
