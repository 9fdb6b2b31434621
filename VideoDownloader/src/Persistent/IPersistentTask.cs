/*
 * Describes a saved task that lists its temporary files and can rebuild itself as a view model.
 */
using System.Collections.Generic;
using VideoDownloader.ViewModels;

namespace VideoDownloader.Persistent
{
    public interface IPersistentTask 
    {
        List<string> TempFileNames { get; set; }
        PersistentDownloadInfoViewModel Restore(MainViewModel mainViewModel);        
    }
}
