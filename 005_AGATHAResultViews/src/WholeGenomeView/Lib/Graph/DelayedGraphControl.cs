/*
 * A WPF control base that throttles costly redraws. A render more than 500 ms after the last full
 * draw, or one the subclass flags through ShouldDrawImmediately, calls OnDraw. A render inside
 * that window calls the cheaper OnDrawCache and starts a 300 ms timer. When the timer ticks, it
 * clears the last draw time and invalidates the visual, so the next render is a full OnDraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Graph
{
	public abstract class DelayedGraphControl : Control
	{
		protected DateTime _lastDrawTime = DateTime.MinValue;

		private DispatcherTimer _timer;

		public DelayedGraphControl()
		{
			_timer = new DispatcherTimer( TimeSpan.FromMilliseconds( 300 ), DispatcherPriority.Render, OnTimerTick, Dispatcher );
		}

		protected abstract bool ShouldDrawImmediately();
		protected abstract void OnDraw( DrawingContext drawingContext, int width, int height );
		protected abstract void OnDrawCache( DrawingContext drawingContext, int width, int height );
		protected virtual void OnDrawOtherContents( DrawingContext drawingContext, int width, int height )
		{
		}

		protected override void OnRender( DrawingContext drawingContext )
		{
			try
			{
				DateTime currentTime = DateTime.Now;
				int width = (int) RenderSize.Width;
				int height = (int) RenderSize.Height;
				// A zero or negative size returns before anything is painted, including the
				// background.
				if ( width <= 0 || height <= 0 )
				{
					return;
				}
				Brush background = Background;
				if ( background != null )
				{
					drawingContext.DrawRectangle( background, null, new Rect( 0, 0, width, height ) );
				}
				// Because OnTimerTick sets _lastDrawTime to MinValue, this test always passes on
				// the render the timer triggers.
				if ( ( currentTime - _lastDrawTime ).TotalMilliseconds > 500 || ShouldDrawImmediately() )
				{
					if ( _timer.IsEnabled )
					{
						_timer.Stop();
					}
					_lastDrawTime = currentTime;
					OnDraw( drawingContext, width, height );
				}
				else
				{
					_timer.Start();
					OnDrawCache( drawingContext, width, height );
				}
				OnDrawOtherContents( drawingContext, width, height );
				base.OnRender( drawingContext );
			}
			catch
			{
			}
		}

		private void OnTimerTick( object sender, EventArgs e )
		{
			_timer.Stop();
			_lastDrawTime = DateTime.MinValue;
			InvalidateVisual();
		}
	}
}
