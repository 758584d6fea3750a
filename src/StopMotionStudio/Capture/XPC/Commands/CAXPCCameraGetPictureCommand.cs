/*
 * Asks the broker to take a picture with the command Capture and the cache folder path as its
 * argument, then turns the reply into a bitmap, an optional raw file path and an error for the
 * caller's action. The reply's Image entry is a JSON list of file paths; files with image
 * extensions are loaded at the requested size and any other file is treated as the raw file.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using Newtonsoft.Json;
using StopMotionStudio.Capture.XPC;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Windows.Graphics.Imaging;
using Windows.Storage;

namespace StopMotionStudio.Capture.XPC.Commands
{
    class CAXPCCameraGetPictureCommand : CAXPCCameraCommand
    {
        Action<SoftwareBitmap, String, Exception> mBitmapAction;

        public CAXPCCameraGetPictureCommand(StorageFolder cacheFolder, CASize requestedImageSize, Action<SoftwareBitmap, String, Exception> action) 
            : base("Capture", 0, null)
        {
            mArg = cacheFolder.Path;
            string? rawFilePath = null;

            mBitmapAction = action;

            // The base gets a null handler and this one replaces it. As an async lambda stored in
            // an Action, it returns to SendCommand at its first await, so ExecuteAsync can finish
            // before the bitmap is loaded and mBitmapAction is called.
            mCompletionHandler = new Action<CAXPCCameraResult>(async (CAXPCCameraResult response) =>
            {
                if (response == null || response.data.ContainsKey("Image") == false)
                {
                    // The broker's Error text is used when there is one; otherwise a fixed
                    // message.
                    String errorMessage = response?.data.GetValueOrDefault("Error") as String;
                    String message = errorMessage != null ? errorMessage : "No image received from camera. (37)";
                    mBitmapAction(null!, null!, new Exception(message));
                }
                else
                {
                    SoftwareBitmap sof = null;

                    try
                    {
                        // ... try to load image from cache folder
                        String imagePathsJSON = response.data["Image"] as String;
                        List<String> imagePaths = JsonConvert.DeserializeObject<List<String>>(imagePathsJSON!);

                        if(imagePaths == null || imagePaths.Count == 0)
                        {
                            mBitmapAction(null!, null!, new Exception("No image received from camera. (47)"));
                            return;
                        }

                        // With several paths, the last image file wins and the last non-image path
                        // becomes the raw path; for [p1, p2] where only p1's extension counts as
                        // an image, p1 is loaded and p2 is the raw file.
                        foreach (String imagePath in imagePaths)
                        {
                            string filename = Path.GetFileName(imagePath);
                            String extension = Path.GetExtension(imagePath).ToLowerInvariant();

                            if(CAFileManager.IsImage(extension))
                            {
                                sof = await CAFileManager.GetSoftwareBitmapFromFileAsync(imagePath, requestedImageSize);
                            } else
                            {
                                rawFilePath = imagePath;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Bad JSON or a failed load ends here, with the exception passed as the
                        // error.
                        DLog.Debug(ex.Message);
                        mBitmapAction(null!, null!, ex);
                        return;
                    }

                    // If no path was an image, sof is still null while the error is null too.
                    mBitmapAction(sof!, rawFilePath!, null!);
                }
            });
        }
    }
}
