/*
 * Declares the managed COM interop view of a native media-utility library. It holds creatable
 * wrapper classes whose extern methods the runtime forwards to the COM objects named by their
 * GUIDs, the dual interfaces those wrappers implement, two status enums and an auto-crop event
 * sink. Creating a wrapper with new makes the runtime instantiate the COM object, and callers then
 * use either the class or its matching interface. Arguments typed object travel as IUnknown
 * pointers, and results come back the same way. Native code binds by vtable slot and by DispId, so
 * declaration order, DispIds and GUIDs must stay exactly as declared.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FMMediaUtilsLib
{
	/// <summary>
	/// Implements IFMAutoCropEvents so that an OnDone call reaching this object is passed to a
	/// managed delegate; FHidden keeps the type out of type-library browsing.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class IFMAutoCropEvents_SinkHelper : IFMAutoCropEvents
	{
		/// <summary>
		/// Target of OnDone; when it is null, an incoming OnDone is silently dropped.
		/// </summary>
		public IFMAutoCropEvents_OnDoneEventHandler m_OnDoneDelegate;

		/// <summary>
		/// Starts at zero in the constructor and is public, so code outside this class can store a
		/// value here.
		/// </summary>
		public int m_dwCookie;

		public void OnDone()
		{
			// The null check means a notification that arrives before a handler is attached does
			// nothing rather than throwing.
			if (m_OnDoneDelegate != null)
			{
				m_OnDoneDelegate();
			}
		}

		/// <summary>
		/// Internal, so only code in this assembly can create a sink; it starts with no handler and
		/// a zero cookie.
		/// </summary>
		internal IFMAutoCropEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnDoneDelegate = null;
		}
	}

	/// <summary>
	/// FCanCreate lets callers write new DetectAverageFormatClass(), and the runtime then creates
	/// the COM object registered under this GUID. Each extern member forwards to the same DispId on
	/// the native object.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("34828D7B-DC12-4AB8-8C44-87282F920D34")]
	[ClassInterface(ClassInterfaceType.None)]
	public class DetectAverageFormatClass : IDetectAverageFormat, DetectAverageFormat
	{
		/// <summary>
		/// The source is handed over as a raw IUnknown pointer, so any COM object can be passed
		/// without a managed interface type.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void SetSource([In][MarshalAs(UnmanagedType.IUnknown)] object pMediaSource);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern void Search();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void Close();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern void Cancel();

		/// <summary>
		/// The DispIds jump from 4 to 10 and later to 25; they must match IDetectAverageFormat
		/// exactly or dispatch calls reach the wrong native method. The returned IUnknown arrives
		/// as a plain object that the caller must cast.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		public virtual extern object GetTrackCodecFormat([In] int TrackType, [In] int TrackIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(25)]
		public virtual extern void SearchSync();
	}

	/// <summary>
	/// ComSourceInterfaces names IFMAutoCropEvents as the outgoing event interface. The two
	/// trailing null characters end that list.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("7DBBE840-4E63-48F8-8688-A88BABC05740")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("FMMediaUtilsLib.IFMAutoCropEvents\0\0")]
	public class FMAutoCropClass : IFMAutoCrop, FMAutoCrop, IFMAutoCropEvents_Event
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void CalcEdges([In][MarshalAs(UnmanagedType.IUnknown)] object pDataVideo);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		public virtual extern void DetectFromSource([In][MarshalAs(UnmanagedType.IUnknown)] object pMediaSource);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		public virtual extern void Cancel();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		public virtual extern void Close();

		/// <summary>
		/// DispId 12 must match IFMAutoCrop; the thumbnail comes back as an untyped COM object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		public virtual extern object GetThumbnail();
	}

	/// <summary>
	/// Creatable wrapper for the CUDA status object; its methods mirror IFMCudaStatus member for
	/// member.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("1EEFF731-212B-4949-BE08-B2FB707114C6")]
	[ClassInterface(ClassInterfaceType.None)]
	public class FMCudaStatusClass : IFMCudaStatus, FMCudaStatus
	{
		/// <summary>
		/// The native side returns an integer that the runtime maps onto FM_CUDA_STATUS by value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern FM_CUDA_STATUS DetectCUDA();

		/// <summary>
		/// The BSTR from native code is converted to a managed string by the runtime.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetCardName();
	}

	/// <summary>
	/// Creatable wrapper whose only method reports DXVA availability through FM_DXVA_STATUS.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("A9A96E37-607C-4C44-AA66-C7CE86414C4D")]
	[ClassInterface(ClassInterfaceType.None)]
	public class FMDXVAStatusClass : IFMDXVAStatus, FMDXVAStatus
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern FM_DXVA_STATUS DetectDXVA();
	}

	/// <summary>
	/// Values are implicit, so OK is 0, NEED_UPDATE 1, NOT_FOUND 2 and ENCODER_UNSUPPORTED 3.
	/// Reordering the members would change how native return codes are read.
	/// </summary>
	public enum FM_CUDA_STATUS
	{
		FM_CUDA_OK,
		FM_CUDA_NEED_UPDATE,
		FM_CUDA_NOT_FOUND,
		FM_CUDA_ENCODER_UNSUPPORTED
	}

	/// <summary>
	/// FM_DXVA_OK is 0 and FM_DXVA_NOT_FOUND is 1; the order is part of the native contract.
	/// </summary>
	public enum FM_DXVA_STATUS
	{
		FM_DXVA_OK,
		FM_DXVA_NOT_FOUND
	}

	/// <summary>
	/// A dual interface, so callers can reach it through the vtable or through IDispatch. Vtable
	/// slots follow declaration order, so members must not be reordered or inserted.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("BDA777E5-1E97-4F90-8ABA-616F33095131")]
	public interface IDetectAverageFormat
	{
		/// <summary>
		/// SetSource takes the media source as a raw IUnknown.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void SetSource([In][MarshalAs(UnmanagedType.IUnknown)] object pMediaSource);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void Search();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void Close();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void Cancel();

		/// <summary>
		/// TrackType and TrackIndex are passed through as plain 32-bit integers; this code applies
		/// no range checks.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetTrackCodecFormat([In] int TrackType, [In] int TrackIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(25)]
		void SearchSync();
	}

	/// <summary>
	/// Dual interface for auto-crop; CalcEdges, DetectFromSource, Cancel, Close and GetThumbnail
	/// keep their vtable slots in this order.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("6F7A154C-8FBD-4692-995B-51913389EB52")]
	public interface IFMAutoCrop
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void CalcEdges([In][MarshalAs(UnmanagedType.IUnknown)] object pDataVideo);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void DetectFromSource([In][MarshalAs(UnmanagedType.IUnknown)] object pMediaSource);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void Cancel();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		void Close();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetThumbnail();
	}

	/// <summary>
	/// Dispatch-only interface, so its calls arrive through IDispatch::Invoke keyed by DispId
	/// rather than through vtable slots.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[Guid("CDE84BD1-D8AF-42A9-A0FD-57F5BA38941D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IFMAutoCropEvents
	{
		/// <summary>
		/// PreserveSig means the runtime does not turn a failure result into an exception for this
		/// call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		[DispId(1)]
		void OnDone();
	}

	/// <summary>
	/// ComVisible(false) keeps this managed delegate type out of what COM clients can see.
	/// </summary>
	[ComVisible(false)]
	public delegate void IFMAutoCropEvents_OnDoneEventHandler();

	/// <summary>
	/// Dual interface behind FMCudaStatusClass; DetectCUDA must stay in the first slot and
	/// GetCardName in the second.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("B7DFFEF3-A081-4A27-A949-C57022D2CE46")]
	public interface IFMCudaStatus
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		FM_CUDA_STATUS DetectCUDA();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetCardName();
	}

	/// <summary>
	/// Dual interface behind FMDXVAStatusClass with a single method at DispId 1.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("0A468C52-785F-4E0B-95A4-74DE9081D283")]
	public interface IFMDXVAStatus
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		FM_DXVA_STATUS DetectDXVA();
	}

	/// <summary>
	/// Only DispIds 3 and 10 are declared; Close comes before IsNewScene in vtable order.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("B16EB613-B4C0-4798-95D9-113DA6DAF6F3")]
	public interface ISceneSearch
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void Close();

		/// <summary>
		/// Takes any COM object as IUnknown; without a MarshalAs, the bool result uses the
		/// runtime's default COM marshaling for bool.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		bool IsNewScene([In][MarshalAs(UnmanagedType.IUnknown)] object pUnk);
	}

	/// <summary>
	/// Dual interface behind ThumbnailSearchClass; its six members keep this declaration order for
	/// vtable binding.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("13AF8BBE-0396-4817-A08F-8D0F25AF3288")]
	public interface IThumbnailSearch
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void SetSource([In][MarshalAs(UnmanagedType.IUnknown)] object pMediaSource);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void Search();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void Close();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void Cancel();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object Read();

		/// <summary>
		/// startTime is a 64-bit integer passed by value; this code does not convert its units.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		void FastSearch([In] long startTime);
	}

	/// <summary>
	/// Each property list (codecs, channels, sample rates, bits per sample, bytes per second) is
	/// read as a Count call plus a GetAt call that takes an index. The DispIds skip 4.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("CA998C47-297C-4D7A-99EA-9E3F9546C34C")]
	public interface IWMAProfileManager
	{
		/// <summary>
		/// The codec GUID is sent as a BSTR string and not as a Guid struct; the other four filter
		/// values are plain integers.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		int SetFilter([In][MarshalAs(UnmanagedType.BStr)] string CodecGUID, [In] int iChannel, [In] int iBitsPerSample, [In] int lSamplePerSec, [In] int lBytesPerSec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		int CodecGetCount();

		/// <summary>
		/// Returns the codec GUID as a BSTR string; it takes the same idxCodec parameter name as
		/// every other GetAt method.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string CodecGUIDGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		int ChannelsGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		int ChannelsGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		int SamplePerSecGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		int SamplePerSecGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(9)]
		int BitsPerSampleGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		int BitsPerSampleGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		int BytesPerSecGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		int BytesPerSecGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(20)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string CodecGuidToName([In][MarshalAs(UnmanagedType.BStr)] string Guide);
	}

	/// <summary>
	/// Creatable wrapper for scene detection; its DispIds 3 and 10 match ISceneSearch.
	/// </summary>
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("BD566B56-3483-40CE-B476-D1D28CDC5F2B")]
	public class SceneSearchClass : ISceneSearch, SceneSearch
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void Close();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		public virtual extern bool IsNewScene([In][MarshalAs(UnmanagedType.IUnknown)] object pUnk);
	}

	/// <summary>
	/// Creatable thumbnail-search wrapper; all members except Progress mirror IThumbnailSearch one
	/// for one.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("6D491EDD-AA0C-4AD5-B0DB-4084E0100D28")]
	public class ThumbnailSearchClass : IThumbnailSearch, ThumbnailSearch
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void SetSource([In][MarshalAs(UnmanagedType.IUnknown)] object pMediaSource);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern void Search();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void Close();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern void Cancel();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		public virtual extern object Read();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern void FastSearch([In] long startTime);

		/// <summary>
		/// Progress is declared only on this class and not on IThumbnailSearch, so it can be read
		/// only through a ThumbnailSearchClass reference.
		/// </summary>
		public virtual extern int Progress { [MethodImpl(MethodImplOptions.InternalCall)] get; }
	}

	/// <summary>
	/// Creatable wrapper for the audio profile manager; every DispId here must equal the one in
	/// IWMAProfileManager, including the gap at 4.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("50FFAA60-DABA-4875-8193-C404EB8EE4F8")]
	public class WMAProfileManagerClass : IWMAProfileManager, WMAProfileManager
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern int SetFilter([In][MarshalAs(UnmanagedType.BStr)] string CodecGUID, [In] int iChannel, [In] int iBitsPerSample, [In] int lSamplePerSec, [In] int lBytesPerSec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern int CodecGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string CodecGUIDGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		public virtual extern int ChannelsGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		public virtual extern int ChannelsGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		public virtual extern int SamplePerSecGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		public virtual extern int SamplePerSecGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(9)]
		public virtual extern int BitsPerSampleGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		public virtual extern int BitsPerSampleGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern int BytesPerSecGetCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		public virtual extern int BytesPerSecGetAt([In] int idxCodec);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(20)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string CodecGuidToName([In][MarshalAs(UnmanagedType.BStr)] string Guide);
	}
}
