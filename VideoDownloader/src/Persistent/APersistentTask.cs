/*
 * Serializable base for saved queue entries. Each subclass stores what it needs and, in Restore,
 * turns that back into a PersistentDownloadInfoViewModel tied to the main view model.
 * ParsingPersistentTask keeps only a URL and a queue position. Its restored entry builds a new
 * ParsingViewModel only when the stored delegate is invoked.
 */
using System;
using System.Drawing;
using VideoDownloader.Interface;
using VideoDownloader.Model;
using VideoDownloader.Model.TaskParameter;
using System.Xml.Serialization;
using VideoDownloader.ViewModels;
using VideoDownloader.Facades;

namespace VideoDownloader.Persistent
{
	[Serializable()]
	public abstract class APersistentTask : IPersistentTask
	{
		public abstract PersistentDownloadInfoViewModel Restore(MainViewModel mainViewModel);

		private System.Collections.Generic.List<string> _tempFileNames;

		public System.Collections.Generic.List<string> TempFileNames {
			get { return _tempFileNames; }
			set { _tempFileNames = value; }
		}
		protected Bitmap CreateSiteIcon(SiteID siteID)
		{
			return Model.SiteIDExtensions.GetSiteThumbnail(siteID);
		}
	}
	[Serializable()]
	public class ParsingPersistentTask : APersistentTask
	{
		private readonly string _url;
		private readonly int _queuePosition;

		public ParsingPersistentTask(string url, int queuePosition)
		{
			_url = url;
			_queuePosition = queuePosition;

			TempFileNames = new System.Collections.Generic.List<string>();
		}

		public override PersistentDownloadInfoViewModel Restore(MainViewModel mainViewModel)
		{
			Func<ITaskViewModel> restore = () =>
			{
				// The automation lambdas read mainViewModel at call time, so a restored parser
				// sees the current settings rather than those saved with the task.
				return new ParsingViewModelFacade(_url, () => mainViewModel.IsAutomationEnabled, () => mainViewModel.AutomationViewModel.AutoParameters).CreateParsingViewModel();
			};

		    // The URL is passed as both the title and the URL of the restored entry.
		    return new PersistentDownloadInfoViewModel(mainViewModel, CreateSiteIcon(SiteIDFromAbstractSite(Tools.UrlTools.GetSiteByUrl(_url))), _url, _url, restore, _queuePosition);
		}

	    private SiteID SiteIDFromAbstractSite(SupportedSite.ISite site)
	    {
	        // A URL that matches no known site gives a null site, which maps to SiteID.Unknown so
	        // an icon can still be chosen.
	        return site == null ? SiteID.Unknown : site.SiteID;
	    }
	}
}
