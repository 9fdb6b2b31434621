/*
 * Behavior that cancels an element's own handling of the mouse wheel and then re-raises the wheel
 * movement as a plain MouseWheel event from that element.
 */
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interactivity;

namespace VideoDownloader
{
	public sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
	{
		public IgnoreMouseWheelBehavior()
		{
		}

		private void AssociatedObjectPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Marking the preview event handled stops the original wheel event on its route. The
			// new event carries the same device, timestamp and delta.
			e.Handled = true;

			var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
			eventArg.RoutedEvent = UIElement.MouseWheelEvent;

			this.AssociatedObject.RaiseEvent(eventArg);
		}

		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.PreviewMouseWheel += new MouseWheelEventHandler(AssociatedObjectPreviewMouseWheel);

		}

		protected override void OnDetaching()
		{
			// A fresh delegate still unsubscribes, because delegates to the same method on the
			// same target compare equal.
			AssociatedObject.PreviewMouseWheel -= new MouseWheelEventHandler(AssociatedObjectPreviewMouseWheel);
			base.OnDetaching();
		}
	}
}
