/*
 * Folder queries: free disk space, path checks and temp-folder disk placement.
 */
namespace VideoDownloader.Services
{
    public interface IFolderInfoService
    {
        double AvailableFreeSpace(string path);
        void CheckPath(string path);
        bool TempFolderIsOnSameSystemDisk(string path);
    }
}
