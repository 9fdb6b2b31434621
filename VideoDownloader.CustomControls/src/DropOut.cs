using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VideoDownloader.CustomControls
{
    public delegate void DropOutClosingEventHandler(object sender);

    /// <summary>
    /// A pop-up panel shown at a point of its window. Escape closes it: IsClosing is raised first,
    /// and the drop-out hides itself unless a handler cleared CanClose.
    /// </summary>
    public class DropOut : Popup
    {
        public DropOut()
        {
            Placement = PlacementMode.Relative;
            StaysOpen = true;
        }

        public event DropOutClosingEventHandler IsClosing;

        /// <summary>
        /// Whether the drop-out still closes itself after IsClosing; set again each time it is shown.
        /// </summary>
        public bool CanClose { get; set; }

        public bool IsShown
        {
            get { return IsOpen; }
            set
            {
                if (value)
                {
                    PlacementTarget = Window.GetWindow(this);
                    CanClose = true;
                }
                IsOpen = value;
            }
        }

        /// <summary>
        /// Top-left corner of the drop-out, in the coordinates of its window.
        /// </summary>
        public Point PlacementPoint
        {
            get { return new Point(HorizontalOffset, VerticalOffset); }
            set
            {
                HorizontalOffset = value.X;
                VerticalOffset = value.Y;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key != Key.Escape || !IsShown)
            {
                return;
            }
            e.Handled = true;
            IsClosing?.Invoke(this);
            if (CanClose)
            {
                IsShown = false;
            }
        }
    }
}
