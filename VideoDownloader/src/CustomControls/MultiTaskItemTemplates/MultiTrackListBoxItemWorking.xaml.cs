/*
 * Code-behind for a multi-track list box item. It adds a GridEffect dependency property, clears
 * its subtask list selection when a mediator message arrives, and turns a left double-click over
 * one inner grid into a play or pause command. The mediator registration happens in the
 * constructor, so each instance wires its own ClearSelection handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Tools;
using VideoDownloader.CustomControls.MultiTaskItemTemplates;

namespace VideoDownloader.CustomControls.MultiTaskItemTemplates
{
    /// <summary>
    /// MultiTrackListBoxItemWorking.xaml 的交互逻辑
    /// </summary>
    public partial class MultiTrackListBoxItemWorking : UserControl
    {
        /// <summary>
        /// Registered with null metadata, so GridEffect defaults to null and has no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty GridEffectProperty=
            DependencyProperty.Register("GridEffect",typeof(Effect),typeof(MultiTrackListBoxItemWorking),null);

        public MultiTrackListBoxItemWorking()
        {
            InitializeComponent();

            // Lets view models clear the subtask selection by sending
            // ClearSelection, without holding a reference to this control.
            Mediator<ViewModelMessage>.Instance.Register(ClearSelection, ViewModelMessage.ClearSelection);
        }

        public Effect GridEffect
        {
            get { return (Effect)GetValue(GridEffectProperty); }
            set { SetValue(GridEffectProperty, value); }
        }

        private void ClearSelection(object obj)
        {
            // A null payload is ignored, so a sender must pass some non-null object for the
            // selection to be cleared.
            if (obj != null)
            {
                subtaskListbox.SelectedItems.Clear();
            }
        }

        private void ExecuteActiveButtonCommand()
        {
            // Play takes priority: its command runs with a null parameter only if the button is
            // visible, bound and CanExecute agrees. Otherwise pause is tried under the same rules,
            // and if neither qualifies nothing happens.
            if (PlayButton.Visibility == Visibility.Visible &&
                            PlayButton.Command != null && PlayButton.Command.CanExecute(null))
            {
                PlayButton.Command.Execute(null);
            }
            else if (PauseButton.Visibility == Visibility.Visible &&
                        PauseButton.Command != null && PauseButton.Command.CanExecute(null))
            {
                PauseButton.Command.Execute(null);
            }
        }

        private void UserControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks elsewhere on the control are ignored; the command runs only when the
            // pointer is over gridForMouseDoubleClick and the changed button is the left one.
            if (gridForMouseDoubleClick.IsMouseOver)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    ExecuteActiveButtonCommand();
                }
            }
        }
    }
}
