using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.FrameEditor.Audio.AudioEditor;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Editing;
using Windows.Media.Playback;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.FileProperties;
using WinRT;

namespace Stop_Motion_Studio.UI
{
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IUIElementOverrides")]
    public sealed partial class CAVideoTrimmViewController : ContentDialog, IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.MediaPlayerElement MyMediaPlayerElement;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock TimeLabel;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ThumbailsStack;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CATrimView TrimView;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock WarningLabel;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private bool _contentLoaded;


        public int Begin = -1;
        public int End = -1;

        public CAVideoTrimmViewController(StorageFile file)
        {
            this.InitializeComponent();

            this.Title = CALocalize.Localize("Video");

            this.PrimaryButtonText = CALocalize.Localize(this.PrimaryButtonText);
            this.SecondaryButtonText = CALocalize.Localize(this.SecondaryButtonText);


            this.Opened += async (s, e) =>
            {
                if (file != null)
                {
                    this.MyMediaPlayerElement.Source = MediaSource.CreateFromStorageFile(file);

                    var videoProperties = await file.Properties.GetVideoPropertiesAsync();
                    int duration = (int)videoProperties.Duration.TotalMilliseconds;
                    if (duration > 0)
                    {
                        App.MainDispatcherQueue.TryEnqueue(() =>
                        {
                            this.TrimView.Prepare(0, duration, duration, -1, -1);
                        });
                    }


                    var numberOfThumbnails = 10;
                    var thumbSize = (int)(this.ThumbailsStack.Width / numberOfThumbnails);
                    await GeneratePreviewStripe(file, numberOfThumbnails, thumbSize);
                }
            };
            this.Closing += (s, e) =>
            {
                this.MyMediaPlayerElement.Source = null;
            };

            this.TrimView.TrimListener = (playhead, begin, end, duration, fin, fout) =>
            {
                App.MainDispatcherQueue.TryEnqueue(() =>
                {
                    if (this.MyMediaPlayerElement.MediaPlayer == null)
                    {
                        return;
                    }
                    this.MyMediaPlayerElement.MediaPlayer.PlaybackSession.Position = TimeSpan.FromMilliseconds(playhead);
                    this.TimeLabel.Text = CAUtil.FormatDurationFromMiliSeconds(begin) + "-" + CAUtil.FormatDurationFromMiliSeconds(end);
                    if (end - begin > 30000)
                    {
                        this.WarningLabel.Text = CALocalize.Localize("Please select a shorter segment or content may be skipped.");
                    }
                    else
                    {
                        this.WarningLabel.Text = null;
                    }
                    this.Begin = begin;
                    this.End = end;
                });
            };
        }

        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
        }

        private async Task GeneratePreviewStripe(StorageFile file, int numberOfThumbnails, int thumbSize, CancellationToken ct = default)
        {
            if (file == null || numberOfThumbnails <= 0) return;

            this.ThumbailsStack.Children.Clear();

            try
            {
                var clip = await MediaClip.CreateFromFileAsync(file);
                var composition = new MediaComposition();
                composition.Clips.Add(clip);

                long totalDurationTicks = composition.Duration.Ticks;
                long intervalTicks = totalDurationTicks / numberOfThumbnails;

                for (int i = 0; i < numberOfThumbnails; i++)
                {
                    if (ct.IsCancellationRequested) break;

                    TimeSpan timestamp = TimeSpan.FromTicks(i * intervalTicks);

                    var stream = await composition.GetThumbnailAsync(timestamp, thumbSize, 0, VideoFramePrecision.NearestFrame).AsTask(ct);
                    var bitmap = new BitmapImage();
                    await bitmap.SetSourceAsync(stream);

                    var img = new Microsoft.UI.Xaml.Controls.Image
                    {
                        Source = bitmap,
                        Width = thumbSize,
                        Stretch = Stretch.UniformToFill
                    };

                    this.ThumbailsStack.Children.Add(img);
                }

                composition = null;
            }
            catch (OperationCanceledException)
            {
                DLog.Debug("Preview stripe generation canceled.");
            }
            catch (Exception ex)
            {
                DLog.Exception(ex);
            }
        }
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            var resourceLocator = new global::System.Uri("ms-appx:///UI/CAVideoTrimmViewController.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((global::Microsoft.UI.Xaml.Controls.ContentDialog)target).PrimaryButtonClick += this.ContentDialog_PrimaryButtonClick;
                    break;
                case 2:
                    this.MyMediaPlayerElement = target.As<global::Microsoft.UI.Xaml.Controls.MediaPlayerElement>();
                    break;
                case 3:
                    this.TimeLabel = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                case 4:
                    this.ThumbailsStack = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                    break;
                case 5:
                    this.TrimView = target.As<global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CATrimView>();
                    break;
                case 6:
                    this.WarningLabel = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
            }
            _contentLoaded = true;
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }
    }
}
