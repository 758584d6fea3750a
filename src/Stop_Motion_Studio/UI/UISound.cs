/*
 * Enumerates the user-interface sounds: trash, camera timer, click, shutter and error.
 */
using Microsoft.Graphics.Canvas.UI.Xaml;
using StopMotionStudio;
using Windows.Storage;
namespace Stop_Motion_Studio.UI {
public enum UISound
{
    Trash,
    CameraTimer,
    CameraClick,
    CameraShutter,
    CameraError
}
}
