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
        private async void MoveFrames(string undoID, List<CAFrame> frames)
        {
            // Restores each listed frame's image from the undo cache folder named by undoID,
            // writing it back through the image producer.
            var imageProducer = new CAImageProducer(mProject);
            try
            {
                // Any failure to open the cache folder or a file ends the whole loop and is
                // reported once; frames after the failing one are not restored.
                StorageFolder imageCacheFolder = await GetUndoCacheWithID(undoID,false);
               
                foreach (var frame in frames)
                {
                    // Get the image bytes from the Undo stack
                    var file = await imageCacheFolder.GetFileAsync(frame.frameID);
                    // Images are decoded at the project image size, so a cached file of another
                    // size is brought to the project's dimensions.
                    var bitmap = await CAFileManager.GetSoftwareBitmapFromFileAsync(file.Path,mProject.GetProjectImageSize());
                    await imageProducer.StoreImageForFrame(bitmap, frame);
               }
            }
            catch (Exception e)
            {
                CAUtil.ShowErrorMessage(e, "CAFrameEditor");
            }
            finally
            {
                // Runs even after a failure, so frames restored before the error still reach both
                // views; if the first frame fails, the views are refreshed with whatever images
                // they already had.
                FrameByFrameView.UpdateFrames(frames);
                FramePreviewView.UpdateFrame(mProject.GetFrameList().FrameAtPlayhead);
            }
        }
    }
}
