/*
 * Lets an object subscribe to the parsing view model and to each task view model.
 */
namespace VideoDownloader.ViewModels
{
    public interface ISubscriber 
    {
        void SubscribeToParsingViewModel(ParsingViewModel parsingViewModel);
        void SubscribeToTaskViewModels(ITaskViewModel viewModel);
    }
}
