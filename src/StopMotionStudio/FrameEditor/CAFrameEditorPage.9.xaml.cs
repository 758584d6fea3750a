using System;
using System.Collections.Generic;
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.Display;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;
using Microsoft.UI;
using System.Linq;
using Windows.Storage;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.UI;
using Windows.ApplicationModel.Contacts;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.ProjectExplorer;
using Microsoft.UI.Text;
using StopMotionStudio.Capture;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using StopMotionStudio.Store;
using WinRT.Interop;
using Windows.Graphics.Imaging;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAFrameEditorPage:Page, CACaptureView.CACaptureViewListener
    {
    }
}
