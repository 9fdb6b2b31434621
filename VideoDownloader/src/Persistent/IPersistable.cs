/*
 * Lets an object produce a persistent task for a given queue position.
 */
namespace VideoDownloader.Persistent
{
    public interface IPersistable
    {
        IPersistentTask CreatePersistentTask(int queuePosition);
    }
}
