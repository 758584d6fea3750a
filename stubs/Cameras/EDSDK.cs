// Stand-in for the Canon EDSDK camera SDK (the native EDSDK libraries, their EDSDKLib binding and
// the EDSDK.NET SDKHandler wrapper), which cannot be had here. It holds only the members the
// program calls and reports no camera: GetCameraList is empty and nothing is ever raised.
using System.IO;

namespace EDSDKLib
{
	public class EDSDK
	{
		public const uint PropID_SaveTo = 0x0000000b;
		public const uint ObjectEvent_DirItemRequestTransfer = 0x00000208;
		public const uint EDS_ERR_OK = 0x00000000;
		public const uint EDS_ERR_DEVICE_NOT_FOUND = 0x00000080;

		public enum EdsSaveTo : uint
		{
			Camera = 1,
			Host = 2,
			Both = 3,
		}

		public struct EdsPropertyDesc
		{
			public int Form;
			public uint Access;
			public int NumElements;
			public int[] PropDesc;
		}

		/// <summary>
		/// In this stub every call returns EDS_ERR_DEVICE_NOT_FOUND with zero elements and whatever
		/// reference it is given is ignored; the real EDSDK fills the description from the camera
		/// and returns EDS_ERR_OK on success.
		/// </summary>
		public static uint EdsGetPropertyDesc(IntPtr inRef, uint inPropertyID, ref EdsPropertyDesc outPropertyDesc)
		{
			outPropertyDesc.NumElements = 0;
			outPropertyDesc.PropDesc = new int[0];
			return EDS_ERR_DEVICE_NOT_FOUND;
		}
	}
}

namespace EDSDK.NET
{
	public class Camera
	{
		public IntPtr Ref { get; }
	}

	public delegate void JobStatusChangedHandler(uint status);
	public delegate void DataDownloadedHandler(string filepath);
	public delegate void LiveViewUpdate(Stream img);
	public delegate uint SDKObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);

	public class SDKHandler : IDisposable
	{
		public event JobStatusChangedHandler JobStatusChanged;
		public event DataDownloadedHandler DataDownloadedEvent;
		public event LiveViewUpdate LiveViewUpdated;
		public event SDKObjectEventHandler SDKObjectEvent;
		public event EventHandler CameraHasShutdown;

		public Camera MainCamera { get; private set; }
		public string ImageSaveDirectory { get; set; }
		public bool IsLiveViewOn { get; private set; }

		public List<Camera> GetCameraList() => new List<Camera>();

		public void OpenSession(Camera camera) { }

		public void CloseSession() { }

		public uint GetSetting(uint propId) => 0;

		public List<int> GetSettingsList(uint propId) => new List<int>();

		public void SetSetting(uint propId, uint value) { }

		public void TakePhoto() { }

		public void DownloadImage(IntPtr objectPointer, string directory) { }

		public void StartLiveView() { }

		public void StopLiveView(bool lvOff = true) { }

		public void Dispose() { }
	}

	public static class CameraValues
	{
		public static string ISO(uint value) => "";

		public static string AV(uint value) => "";

		public static string TV(uint value) => "";
	}
}
