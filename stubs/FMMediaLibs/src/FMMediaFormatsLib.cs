// Stand-in: interop declaration of the base media data interface of the maker's native COM format
// library (FMMediaFormatsLib), which no file of the project defines; DetectorHelper declares the
// IMediaDataVideo derived from it. No member of it is called.
// COM cannot activate on Linux, so the FFMpeg detect route and its preview stop at activation here.

namespace FMMediaFormatsLib
{
	public interface IMediaData
	{
	}
}
