using System.Collections.Generic;
using System.Windows;
using VideoDownloader.Common.ViewModels;

namespace VideoDownloader.Common.Tools
{
    /// <summary>
    /// Which window shows which view model, so view models can reach their window's dispatcher
    /// and own dialogs.
    /// </summary>
    public class ViewRegistry
    {
        private static readonly ViewRegistry _instance = new ViewRegistry();

        private readonly Dictionary<ViewModelBase, Window> _views = new Dictionary<ViewModelBase, Window>();

        public static ViewRegistry Instance
        {
            get { return _instance; }
        }

        public void Register(ViewModelBase viewModel, Window view)
        {
            lock (_views)
            {
                _views[viewModel] = view;
            }
        }

        /// <summary>
        /// Null when the view model has no registered window (or is null).
        /// </summary>
        public Window GetView(ViewModelBase viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            lock (_views)
            {
                Window view;
                return _views.TryGetValue(viewModel, out view) ? view : null;
            }
        }
    }
}
