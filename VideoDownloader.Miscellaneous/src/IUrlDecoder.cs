/*
 * Contract for a single string-to-string conversion, exposed as Decode.
 */
namespace VideoDownloader.Miscellaneous
{
    public interface IUrlDecoder
    {
        string Decode(string source);
    }
}
