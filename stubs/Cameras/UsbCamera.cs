// Stand-in for GitHub.secile.Video.UsbCamera, a DirectShow webcam library that no package registry
// serves. It holds only the members the program calls and reports no camera: FindDevices finds
// none, a device has no video formats, and every property is unavailable.
using System.Drawing;

namespace GitHub.secile.Video
{
	public class UsbCamera
	{
		public class VideoFormat
		{
			public string SubType { get; set; }
			public Size Size { get; set; }
			public int Fps { get; set; }
		}

		public class PropertyItems
		{
			public class Property
			{
				public int Min { get; private set; }
				public int Max { get; private set; }
				public int Step { get; private set; }
				public int Default { get; private set; }
				public DirectShow.CameraControlFlags Flags { get; private set; }
				public bool Available { get; private set; }
				public bool CanAuto { get; private set; }

				public int GetValue() => 0;
				public DirectShow.CameraControlFlags GetCurrentFlags() => DirectShow.CameraControlFlags.None;
				public void SetValue(DirectShow.CameraControlFlags flags, int value) { }
			}

			public Property this[DirectShow.CameraControlProperty item] => new Property();
			public Property this[DirectShow.VideoProcAmpProperty item] => new Property();
		}

		public PropertyItems Properties { get; } = new PropertyItems();

		/// <summary>
		/// This stub ignores both arguments and opens no device, whereas the library's constructor
		/// builds a DirectShow capture graph for the chosen camera and format.
		/// </summary>
		public UsbCamera(int cameraIndex, VideoFormat format)
		{
		}

		public static string[] FindDevices() => new string[0];

		public static VideoFormat[] GetVideoFormat(int cameraIndex) => new VideoFormat[0];

		public void Start() { }

		public void Stop() { }

		public void Release() { }
	}

	public static class DirectShow
	{
		[Flags]
		public enum CameraControlFlags
		{
			None = 0x0,
			Auto = 0x1,
			Manual = 0x2,
		}

		public enum CameraControlProperty
		{
			Pan = 0,
			Tilt = 1,
			Roll = 2,
			Zoom = 3,
			Exposure = 4,
			Iris = 5,
			Focus = 6,
		}

		public enum VideoProcAmpProperty
		{
			Brightness = 0,
			Contrast = 1,
			Hue = 2,
			Saturation = 3,
			Sharpness = 4,
			Gamma = 5,
			ColorEnable = 6,
			WhiteBalance = 7,
			BacklightCompensation = 8,
			Gain = 9,
		}
	}
}
