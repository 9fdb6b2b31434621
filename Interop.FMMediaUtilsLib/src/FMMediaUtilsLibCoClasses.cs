using System.Runtime.InteropServices;

namespace FMMediaUtilsLib
{
	/// <summary>
	/// Coclass interfaces: each carries the IID of its default interface, so a cast of an activated
	/// object asks it for that interface, and CoClass names the class that `new` activates.
	/// </summary>
	[ComImport]
	[Guid("BDA777E5-1E97-4F90-8ABA-616F33095131")]
	[CoClass(typeof(DetectAverageFormatClass))]
	public interface DetectAverageFormat : IDetectAverageFormat
	{
	}

	[ComImport]
	[Guid("6F7A154C-8FBD-4692-995B-51913389EB52")]
	[CoClass(typeof(FMAutoCropClass))]
	public interface FMAutoCrop : IFMAutoCrop, IFMAutoCropEvents_Event
	{
	}

	[ComImport]
	[Guid("B7DFFEF3-A081-4A27-A949-C57022D2CE46")]
	[CoClass(typeof(FMCudaStatusClass))]
	public interface FMCudaStatus : IFMCudaStatus
	{
	}

	[ComImport]
	[Guid("0A468C52-785F-4E0B-95A4-74DE9081D283")]
	[CoClass(typeof(FMDXVAStatusClass))]
	public interface FMDXVAStatus : IFMDXVAStatus
	{
	}

	[ComImport]
	[Guid("B16EB613-B4C0-4798-95D9-113DA6DAF6F3")]
	[CoClass(typeof(SceneSearchClass))]
	public interface SceneSearch : ISceneSearch
	{
	}

	/// <summary>
	/// Progress has no known slot in IThumbnailSearch's vtable (its DispIds skip 6-10), so this
	/// interface is bound through IDispatch and Progress is looked up by name at call time; the
	/// inherited members still go through IThumbnailSearch's vtable.
	/// </summary>
	[ComImport]
	[Guid("13AF8BBE-0396-4817-A08F-8D0F25AF3288")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[CoClass(typeof(ThumbnailSearchClass))]
	public interface ThumbnailSearch : IThumbnailSearch
	{
		int Progress { get; }
	}

	[ComImport]
	[Guid("CA998C47-297C-4D7A-99EA-9E3F9546C34C")]
	[CoClass(typeof(WMAProfileManagerClass))]
	public interface WMAProfileManager : IWMAProfileManager
	{
	}

	/// <summary>
	/// The managed event interface of IFMAutoCropEvents. It is left without members: the provider
	/// exposes OnDone as add_OnDone/remove_OnDone methods, which C# cannot bind to an interface
	/// event.
	/// </summary>
	[ComEventInterface(typeof(IFMAutoCropEvents), typeof(IFMAutoCropEvents_EventProvider))]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public interface IFMAutoCropEvents_Event
	{
	}
}
