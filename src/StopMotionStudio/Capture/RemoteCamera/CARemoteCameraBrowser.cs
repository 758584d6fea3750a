/*
 * Provides a capture browser whose start and stop methods are empty, so it finds nothing.
 */
using System.Net.NetworkInformation;

using calvirix.stopmotionstudio.log;

namespace StopMotionStudio.Capture.RemoteCamera {
	class CARemoteCameraBrowser : CACaptureBrowser {
		public override async void StartBrowser() {
		}
		public override void StopBrowser() {
		}
	}
}
