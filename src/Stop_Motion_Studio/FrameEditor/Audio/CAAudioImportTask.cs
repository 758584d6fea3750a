/*
 * Transcodes a chosen audio file into a WAV or M4A track in one fixed format, using the Windows
 * media transcoder. Both public writers build an encoding profile and hand it to one shared
 * routine. That routine prepares and runs the transcode, posts progress notifications, and turns
 * cancellation into a false result. The operation and wait-dialog fields are shared across calls,
 * so each call clears them only while they still point at its own.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using StopMotionStudio.Util;
using Stop_Motion_Studio.ProjectExplorer;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI.Popups;

namespace Stop_Motion_Studio.FrameEditor.Audio;

internal class CAAudioImportTask
{
    /// <summary>
    /// Token source owned by the task for calls made without a token. Each such call cancels the
    /// previous source before replacing it.
    /// </summary>
    private CancellationTokenSource? mCancellationTokenSource = null;
    private Windows.Foundation.IAsyncActionWithProgress<double>? _transcodeOp = null;
    private double _progress = 0;

    private FrameworkElement? mContext = null;
    private CAWaitView? waitView = null;

    public CAAudioImportTask(FrameworkElement? context = null)
    {
        mContext = context;
    }

    /// <summary>
    /// Adds the accepted audio and container extensions to the picker. Each entry keeps its leading
    /// dot, which FileTypeFilter requires.
    /// </summary>
    internal static void AddFileFilterForAudio(FileOpenPicker openPicker)
    {
        string[] fileTypes = {
                ".mp3",
                ".wav",
                ".m4a",
                ".wma",
                ".flac",
                ".aac",
                ".mp4",
                ".ogg",
                ".ac3",
                ".aiff",
                ".opus",
                ".ts",
            };

        foreach (var type in fileTypes)
        {
            openPicker.FileTypeFilter.Add(type);
        }
    }

    public async Task<bool> WriteWAVAudioTrack(
        IStorageFile source,
        IStorageFile destination,
        CancellationToken ct = default
    )
    {
        // Uncompressed WAV at 44100 Hz, 16 bits and 2 channels. The Medium preset only seeds the
        // profile before these values overwrite it.
        MediaEncodingProfile profile = MediaEncodingProfile.CreateWav(
            AudioEncodingQuality.Medium
        );
        profile.Audio.ChannelCount = CAAudioConfiguration.Channels;
        profile.Audio.SampleRate = CAAudioConfiguration.SampleRate;
        profile.Audio.BitsPerSample = CAAudioConfiguration.BitsPerSample;

        return await WriteAudioTrack(source, destination, profile, ct);
    }

    public async Task<bool> WriteMP4AudioTrack(
        IStorageFile source,
        IStorageFile destination,
        CancellationToken ct = default
    )
    {
        // M4A (AAC) at a fixed 128000 bits per second, stereo at 44100 Hz. BitsPerSample is left
        // to the preset.
        MediaEncodingProfile profile = MediaEncodingProfile.CreateM4a(
            AudioEncodingQuality.Auto
        );
        profile.Audio.Bitrate = 128000;
        profile.Audio.ChannelCount = CAAudioConfiguration.Channels;
        profile.Audio.SampleRate = CAAudioConfiguration.SampleRate;

        return await WriteAudioTrack(source, destination, profile, ct);
    }

    /// <summary>
    /// Returns true when the transcode finishes and false when it was cancelled. A failed prepare
    /// or any other error is thrown to the caller.
    /// </summary>
    private async Task<bool> WriteAudioTrack(
        IStorageFile source,
        IStorageFile destination,
        MediaEncodingProfile profile,
        CancellationToken ct = default
    )
    {
        bool auto = false;

        // A default token means the caller can't cancel. The task then supplies its own token and
        // a wait dialog holding the same source, and a new such call cancels one still running.
        if (ct == default)
        {
            mCancellationTokenSource?.Cancel();
            mCancellationTokenSource = new CancellationTokenSource();
            ct = mCancellationTokenSource.Token;
            auto = true;
            ShowWaitView();
        }

        // Local copies let the finally block clean up this call's dialog and operation even after
        // a later call has replaced the shared fields.
        CAWaitView? myWaitView = auto ? waitView : null;
        Windows.Foundation.IAsyncActionWithProgress<double>? myOp = null;

        try
        {
            var transcoder = new MediaTranscoder();
            PrepareTranscodeResult prepareOp = await transcoder.PrepareFileTranscodeAsync(
                source,
                destination,
                profile
            );

            if (!prepareOp.CanTranscode)
            {
                throw new Exception(GetTranscodeErrorMessage(prepareOp.FailureReason));
            }

            _transcodeOp = prepareOp.TranscodeAsync();
            myOp = _transcodeOp;

            // Links the .NET token to the WinRT operation. The registration is disposed right
            // after the await, so a late cancel never reaches the operation closed in the outer
            // finally.
            var reg = ct.Register(() => myOp?.Cancel());

            try
            {
                uint lastReportedProgress = 0;

                _transcodeOp.Progress = (info, percent) =>
                {
                    // Posts only when the whole percent rises: 12.3 posts 0.123, 12.9 is skipped,
                    // and 13.0 posts 0.13. Nothing is posted below 1 percent, because the counter
                    // starts at 0.
                    uint currentInt = (uint)percent;
                    if (currentInt > lastReportedProgress)
                    {
                        lastReportedProgress = currentInt;
                        _progress = percent / 100.0;

                        CANotificationManager.PostNotification(
                            this,
                            "NotificationDidUpdateProgress",
                            new System.Collections.Generic.Dictionary<string, object?>
                            {
                                ["progress"] = _progress,
                            }
                        );
                    }
                };

                await _transcodeOp;
            }
            finally
            {
                reg.Dispose();
            }

            return true;
        }
        catch (Exception ex) when (ex is OperationCanceledException || ex.HResult == -2147467260 || ct.IsCancellationRequested)
        {
            // Cancellation, the listed HResult, or any exception once the token is cancelled ends
            // quietly with false. Other exceptions pass through to the caller.
            return false;
        }
        finally
        {
            if (auto)
            {
                myWaitView?.Hide();
                if (ReferenceEquals(waitView, myWaitView))
                {
                    waitView = null;
                }
            }
            if (myOp != null)
            {
                // Closes the WinRT operation in every outcome, and clears the shared field only if
                // no newer call has replaced it.
                myOp.Close();
                if (ReferenceEquals(_transcodeOp, myOp))
                {
                    _transcodeOp = null;
                }
            }
        }
    }

    /// <summary>
    /// Only two failure reasons get their own messages; every other reason reads as an unsupported
    /// format.
    /// </summary>
    private string GetTranscodeErrorMessage(TranscodeFailureReason reason)
    {
        switch (reason)
        {
            case TranscodeFailureReason.InvalidProfile:
                return "Invalid profile.";
            case TranscodeFailureReason.CodecNotFound:
                return "Codec not found.";
            default:
                return "The media format is unsupported.";
        }
    }

    private async Task<ContentDialogResult> ShowDialogAsync(
        FrameworkElement element,
        ContentDialog dialog
    )
    {
        // Returns None without showing anything when the task has no context. The element argument
        // supplies the XamlRoot that a ContentDialog needs before ShowAsync.
        if (mContext == null)
            return ContentDialogResult.None;

        dialog.XamlRoot = element.XamlRoot;

        return await dialog.ShowAsync();
    }

    private void ShowWaitView()
    {
        waitView = new CAWaitView(null);
        waitView.CancellationTokenSource = mCancellationTokenSource;
        // The show task is discarded because ShowAsync completes only when the dialog closes, so
        // awaiting it would hold back the transcode.
        var _ = ShowDialogAsync(mContext, waitView);
    }

    private void HideWaitView()
    {
        waitView?.Hide();
        waitView = null;
    }
}
