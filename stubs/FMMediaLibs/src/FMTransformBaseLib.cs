// Stand-in: interop declarations of the maker's native COM transform library (FMTransformBaseLib),
// which no file of the project defines. Only the members the detector's preview calls are declared.
// COM cannot activate on Linux: Activator.CreateInstance of the CLSID type throws here, so the
// FFMpeg detect route and its preview stop at activation. The real interfaces' IIDs are in no
// file, so these are plain interfaces; a Windows build needs the maker's interop assemblies.

namespace FMTransformBaseLib
{
	/// <summary>Frame scaler, CLSID 8F75E71D-6CE1-43E2-A8C2-2EF1A320955B.</summary>
	public interface TransformResize
	{
		void SetPadColor(int red, int green, int blue);

		void SetCrop(int scale, int left, int top, int right, int bottom);

		int PixelFormat { get; set; }

		void PutData(object pData);

		object GetData();
	}

	/// <summary>Frame rotation, CLSID 1C8380DD-DB16-4944-8968-DD952037D4E1.</summary>
	public interface TransformRotate
	{
	}

	/// <summary>Chain of transforms, CLSID EBDF4619-C280-497B-8365-D63AEDA9D37E.</summary>
	public interface TransformQueue
	{
		void Add(object pTransform);
	}
}
