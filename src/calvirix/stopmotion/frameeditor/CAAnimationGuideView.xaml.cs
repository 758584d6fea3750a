/*
 * Hosts the animation guide layers over a frame: it reads a guides dictionary (the project's own
 * file, else the bundled default), builds one painter layer per entry inside ViewDraw, and keeps
 * any video guide layers in step with the playhead. PrepareForProject must come first, since Load
 * reads the project's image size and file paths. Playhead, play/stop and mask notifications are
 * registered only once a load runs to its end. Unload tears everything down. mLoadGeneration is
 * the state shared between Load, Unload and the deferred stop-playing callback, and it lets a
 * stale async continuation notice it is out of date and stop.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using StopMotionStudio.Painter;
using Stop_Motion_Studio.Painter.Animation_Guides;
using calvirix.stopmotionstudio.log;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using System;
using System.Collections.Generic;
using System.IO;

using System.Diagnostics;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.CompilerServices;
using WinRT;
using Microsoft.UI.Xaml.Interop;

namespace calvirix.stopmotion.frameeditor;

    public sealed partial class CAAnimationGuideView : UserControl
    {
        /// <summary>
        /// Set by PrepareForProject and set to null by Unload; Load copies it into a local so later
        /// steps keep using the project the load started with.
        /// </summary>
        private CAProject mProject;

        // Guides can be loaded asynchronously (video media, etc). If the user
        // unloads the page and reopens/reloads it before an async load finishes,
        // the stale callbacks would attach notification observers for the old
        // project and leak the old content. Every new Load bumps this counter
        // and any async continuation aborts as soon as it observes a stale value.
        private int mLoadGeneration;

        // --- Video playback layers (owned by this view, not the layer manager) ---
        private readonly List<CAPainterGuideMediaVideoLayer> mVideoLayers = new List<CAPainterGuideMediaVideoLayer>();

        // Seeking is throttled: the playhead can move per-frame (drag, goto, frame
        // edit) and every seek triggers a keyframe-snapped decode. Coalesce bursts
        // into a single seek shortly after the playhead settles.
        private readonly DispatcherTimer mSeekTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
        /// <summary>
        /// Latest playhead time in milliseconds; each new move overwrites it, so a timer tick seeks
        /// to the most recent value only.
        /// </summary>
        private int mPendingSeekTimeMS;

        // While the project plays, the VIDEO layers hide entirely; on stop they
        // seek and show again at the exact playhead time (accurate fps sync).
        private bool mIsPlaying;

        /// <summary>
        /// Hooks the control's Unloaded event to Unload and makes the seek timer one-shot: each
        /// tick stops the timer, then seeks every video layer to mPendingSeekTimeMS.
        /// </summary>
        public CAAnimationGuideView()
        {
            this.InitializeComponent();
            this.Unloaded += (s, e) => Unload();
            mSeekTimer.Tick += (s, e) =>
            {
                // Without this stop the timer would keep firing every 150 ms and re-seek the same
                // time over and over.
                mSeekTimer.Stop();
                foreach (CAPainterGuideMediaVideoLayer layer in mVideoLayers)
                {
                    layer.SeekTo(mPendingSeekTimeMS);
                }
            };
        }

        /// <summary>
        /// Load is async void, so this returns at Load's first await, before the layers finish
        /// loading; a null project fails inside Load when it reads the size.
        /// </summary>
        public void PrepareForProject(CAProject project)
        {
            this.mProject = project;
            this.Load(mProject.GetProjectImageSize());
        }

        public void Unload()
        {
            // Bumping the generation before anything else makes every pending Load or stop-playing
            // continuation see a changed value and return without touching the view.
            mLoadGeneration++; // invalidate any in-flight async load
            mProject = null;

            // Observers exist only if a Load reached its end; unregistering when none were
            // registered is harmless for the rest of teardown.
            CANotificationManager.UnregisterObserver(this);
            mSeekTimer.Stop();
            mIsPlaying = false;
            foreach (CAPainterGuideMediaVideoLayer layer in mVideoLayers)
            {
                layer.DisposePlayer();
            }
            mVideoLayers.Clear();

            // Canvases are released while the layers are still reachable through ViewDraw, which
            // is cleared right after.
            foreach (UIElement element in ViewDraw.Children)
            {
                (element as CAPainterLayer)?.ReleaseCanvases();
            }

            ViewDraw.Children.Clear();
        }

        // =================================================================
        // playhead / project notifications
        // =================================================================

        private void NotificationDidMovePlayhead(object sender, Dictionary<string, object> userData)
        {
            // During playback the video layers are hidden, so seeks are skipped;
            // NotificationDidStopPlaying resyncs them once playback ends.
            if (mVideoLayers.Count == 0 || mIsPlaying)
            {
                return;
            }

            int ms;
            // An int TIME_IN_MS wins over FRAME; if neither is present with the expected type, the
            // notification is ignored and no seek is scheduled.
            if (userData.TryGetValue("TIME_IN_MS", out var timeObj) && timeObj is int timeMS)
            {
                ms = timeMS;
            }
            else if (userData.TryGetValue("FRAME", out var frameObj) && frameObj is CAFrame frame)
            {
                ms = CAPainterGuideMediaVideoLayer.TimeForFrame(mProject, frame);
            }
            else
            {
                return;
            }

            // Debounce: moves at 0, 50 and 100 ms each restart the 150 ms interval, so only one
            // seek runs, at about 250 ms, to the time of the last move.
            mPendingSeekTimeMS = ms;
            mSeekTimer.Stop();
            mSeekTimer.Start();
        }

        private void NotificationDidStartPlaying(object sender, Dictionary<string, object> userData)
        {
            mIsPlaying = true;
            // Drops any seek still pending from before playback so it cannot show a layer
            // mid-play.
            mSeekTimer.Stop();
            foreach (CAPainterGuideMediaVideoLayer layer in mVideoLayers)
            {
                layer.HideForPlayback();
            }
        }

        private void NotificationDidStopPlaying(object sender, Dictionary<string, object> userData)
        {
            mIsPlaying = false;
            mSeekTimer.Stop();

            // Re-show the layers at the current playhead time, after the playback
            // indicator has updated (it runs at default priority during play).
            int generation = mLoadGeneration;
            // Low priority lets the playback indicator settle first, so the time read inside is
            // the final playhead position; the captured generation detects an Unload or reload in
            // the meantime.
            this.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                // Also returns if playback restarted before this ran; the next stop schedules its
                // own resync.
                if (generation != mLoadGeneration || mIsPlaying || mProject == null)
                {
                    return;
                }

                int ms = CurrentPlayheadTimeMS();
                foreach (CAPainterGuideMediaVideoLayer layer in mVideoLayers)
                {
                    layer.SeekToAndShow(ms);
                }
            });
        }

        private int CurrentPlayheadTimeMS()
        {
            // Used while loading and after stop; with no project it falls back to time zero.
            if (mProject == null)
            {
                return 0;
            }

            return CAPainterGuideMediaVideoLayer.TimeForFrame(mProject, mProject.GetFrameList().FrameAtPlayhead);
        }

        private void NotificationDidChangeMask(object sender, Dictionary<string, object> userData)
        {
            // The mask can arrive with an explicit identifier; otherwise the
            // project's mask is used, if a project is loaded.
            if (userData.TryGetValue("identifier", out var objId))
            {
                string identifier = Convert.ToString(objId);
                UpdateAspectRatio(identifier);
                return;
            }

            if (mProject == null)
            {
                return;
            }

            UpdateAspectRatio(mProject.MaskRatioName);
        }

        /// <summary>
        /// Only aspect guide layers take the identifier; every other child is left as it is.
        /// </summary>
        private void UpdateAspectRatio(string identifier)
        {
            foreach (UIElement element in ViewDraw.Children)
            {
                if (element is CAPainterGuideAspectLayer layer)
                {
                    layer.MaskIdentifier = identifier;
                }
            }
        }

        // =================================================================
        // loading
        // =================================================================

        private async void Load(CASize size)
        {
            // Example: a Load captures generation 3 and awaits; Unload makes it 4; when the await
            // returns, 3 != 4 and the load abandons its work.
            int generation = ++mLoadGeneration;
            CAProject project = mProject;

            // The guide canvas is sized to the project's pixel size, and each layer below is
            // created with the same size.
            ViewDraw.Width = size.Width;
            ViewDraw.Height = size.Height;

            // Per-project guides: use Guides.dp3 from the project folder when present.
            Dictionary<string, object> guideDictionary = null;
            // A missing or unreadable project file (null result) falls back to the bundled
            // default; if both fail, no layers are built and no observers are registered.
            string projectGuideFile = project.GetFilePath(CAPainterPage.GUIDES_DP3_FILE_NAME);
            if (File.Exists(projectGuideFile))
            {
                guideDictionary = CAFileManager.GetDictonaryFromFile(projectGuideFile);
            }
            if (guideDictionary == null)
            {
                guideDictionary = CAFileManager.GetDictonaryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raw", "guides.dp3"));
            }
            if (guideDictionary == null)
            {
                return;
            }

            // Expects data.layer to be an object array; a dictionary without these keys throws
            // here.
            object[] layers = (object[])(guideDictionary["data"] as Dictionary<string, object>)["layer"];

            // Take a snapshot of the list of items so that later changes to the
            // collection cannot interfere with the iteration.
            List<object> layerItems = new List<object>(layers);

            for (var i = 0; i < layerItems.Count; ++i)    // Loop with the for statement
            {
                var dic = layerItems[i] as Dictionary<string, object>;
                CAPainterLayer.CAPainterLayerType layerType = (CAPainterLayer.CAPainterLayerType)dic!["layer-type"];
                // CreateLayerWithType already adds the layer to ViewDraw, so it is visible before
                // its Load finishes; unsupported types come back null and are skipped.
                CAPainterLayer layer = CreateLayerWithType(layerType, size);

                if (layer == null)
                {
                    continue;
                }

                await layer.Load(dic);

                // The project was unloaded (or replaced) while we were loading:
                // the layers added above must not outlive it.
                if (generation != mLoadGeneration)
                {
                    // Drops the layer whose load was in flight and stops building the rest of the
                    // list.
                    layer.ReleaseCanvases();
                    ViewDraw.Children.Remove(layer);
                    return;
                }

                if (layerType == CAPainterLayer.CAPainterLayerType.GuideCameraInfo)
                {
                    ((CAPainterGuideCameraInfoLayer)layer).Run();
                }

                if (layerType == CAPainterLayer.CAPainterLayerType.GuideMediaVideo)
                {
                    CAPainterGuideMediaVideoLayer videoLayer = (CAPainterGuideMediaVideoLayer)layer;
                    // Registered before LoadMedia so that playhead seeks and Unload's
                    // DisposePlayer already reach this layer while its media loads.
                    mVideoLayers.Add(videoLayer);
                    // Show the frame at the current playhead while loading.
                    videoLayer.SeekTo(CurrentPlayheadTimeMS());
                    await videoLayer.LoadMedia(project);

                    // No removal is needed here: the layer is already in mVideoLayers and
                    // ViewDraw, which Unload disposes and clears.
                    if (generation != mLoadGeneration)
                    {
                        return;
                    }
                }

                // Every layer that finishes loading, including video ones, is passed false here
                // before the next entry is processed.
                layer.SetEnabled(false);
            }

            string ratio = project.MaskRatioName;
            // Applied after all layers exist so that each aspect layer receives the project's
            // mask.
            UpdateAspectRatio(ratio);

            // Registered last, so only a load that reached its end listens for notifications; a
            // stale or failed load registers nothing.
            CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", this.NotificationDidMovePlayhead);
            CANotificationManager.RegisterObserver(this, "NotificationDidStartPlaying", this.NotificationDidStartPlaying);
            CANotificationManager.RegisterObserver(this, "NotificationDidStopPlaying", this.NotificationDidStopPlaying);
            CANotificationManager.RegisterObserver(this, "NotificationDidChangeMask", this.NotificationDidChangeMask);
        }

        /// <summary>
        /// Maps each supported type to its layer class at the given size and adds it to ViewDraw;
        /// unsupported types are logged and return null without adding anything.
        /// </summary>
        private CAPainterLayer CreateLayerWithType(CAPainterLayer.CAPainterLayerType layerType, CASize size)
        {
            CAPainterLayer layer = null;

            switch (layerType)
            {
                case CAPainterLayer.CAPainterLayerType.Drawing:
                {
                    layer = new CAPainterDrawLayer(size);
                    break;
                }
                case CAPainterLayer.CAPainterLayerType.GuideGrid:
                {
                    layer = new CAPainterGuideGridLayer(size);
                    break;
                }
                case CAPainterLayer.CAPainterLayerType.GuideTVSafe:
                {
                    layer = new CAPainterGuideTVSafeLayer(size);
                    break;
                }
                case CAPainterLayer.CAPainterLayerType.GuideAspect:
                {
                    layer = new CAPainterGuideAspectLayer(size);
                    break;
                }
                case CAPainterLayer.CAPainterLayerType.GuideCurve:
                {
                    layer = new Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideCurveLayer(size);
                    break;
                }
                case CAPainterLayer.CAPainterLayerType.GuideMediaImage:
                {
                    layer = new Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideMediaImageLayer(size);
                    break;
                }
                case CAPainterLayer.CAPainterLayerType.GuideMediaVideo:
                {
                    layer = new Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideMediaVideoLayer(size);
                    break;
                }
                case CAPainterLayer.CAPainterLayerType.GuideCameraInfo:
                {
                    layer = new Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideCameraInfoLayer(size);
                    break;
                }

                case CAPainterLayer.CAPainterLayerType.GuideSocialMedia:
                {
                    layer = new Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideSocialMediaLayer(size);
                    break;
                }

                default:
                {
                    DLog.Debug("Layer not supported.");
                    return null;
                }
            }

            if (layer != null)
            {
                ViewDraw.Children.Add(layer);
            }

            return layer;
        }
    }
