/*
 * Implementers keep a collection of persistent download info view models and support adding them,
 * inserting them at a position and removing them.
 */
namespace VideoDownloader.Persistent
{
    using VideoDownloader.ViewModels;

    public interface IPersistentInfoCollection
    {
        void Add(PersistentDownloadInfoViewModel infoViewModel);

        void Insert(int position, PersistentDownloadInfoViewModel infoViewModel);

        void Remove(PersistentDownloadInfoViewModel infoViewModel);
    }
}
