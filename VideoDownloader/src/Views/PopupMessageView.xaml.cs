/*
 * Builds the popup message view from its markup, then applies a style looked up by resource key.
 */
using System.Windows;
using System.Windows.Controls;
using VideoDownloader.CustomControls;

namespace VideoDownloader.Views
{
	/// <summary>
	/// Interaction logic for PopupMessageView.xaml
	/// </summary>
	public partial class PopupMessageView : PopupMessage
	{
		public PopupMessageView()
		{
			this.InitializeComponent();
			// If the key is missing or the resource is not a Style, Style becomes null.
			Style = TryFindResource("PopupMessageStyle") as Style;
		}
	}
}
