using System;
using System.Windows;
using VideoDownloader.Enums;
using VideoDownloader.ViewModels;
using VideoDownloader.Views;

namespace VideoDownloader.PopUps
{
    /// <summary>
    /// Shows a PopupMessageView for a PopupMessageViewModel in the corner of the work area, and
    /// closes it when the view model asks (its lifetime ends or it is clicked away).
    /// </summary>
    public static class PopupPresenter
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(7);

        public static void Show(PopupMessageType type, string message, string outputFilePath)
        {
            var viewModel = new PopupMessageViewModel(type, message, Lifetime, outputFilePath);
            var view = new PopupMessageView { DataContext = viewModel, ShowActivated = false, Topmost = true };
            viewModel.ShowRequest += sender =>
                {
                    view.Show();
                    Rect workArea = SystemParameters.WorkArea;
                    view.Left = workArea.Right - view.ActualWidth;
                    view.Top = workArea.Bottom - view.ActualHeight;
                };
            viewModel.CloseRequest += sender => view.Dispatcher.BeginInvoke(new Action(view.Close));
            viewModel.QuickCloseRequest += sender => view.Dispatcher.BeginInvoke(new Action(view.Close));
            view.Closed += (sender, e) => viewModel.OnMessageClosed();
            viewModel.Show();
        }
    }
}
