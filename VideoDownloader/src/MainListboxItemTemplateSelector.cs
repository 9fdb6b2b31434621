/*
 * Picks the main list's item template by the item's view model type. Any other object gets null,
 * which leaves WPF to its default presentation.
 */
using System.Windows.Controls;
using System.Windows;
using VideoDownloader.ViewModels;

namespace VideoDownloader
{
	public class MainListboxItemTemplateSelector : DataTemplateSelector
	{
		public DataTemplate MultiTaskTemplate { get; set; }

		public DataTemplate ParsingTemplate { get; set; }
		
		public DataTemplate TaskTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{	
			// The type tests run in order, so an item matching several types gets the first
			// template listed.
			if(item is PlaylistViewModel)
			{
				return MultiTaskTemplate;
			}
			else if(item is ParsingViewModel)
			{
				return ParsingTemplate;
			}
			else if(item is TaskViewModel)
			{
				return TaskTemplate;
			} 
			else
			{
				return null;
			}
		}
	}

}
