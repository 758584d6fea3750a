/*
 * A horizontal frame strip that shows a project's frames as thumbnails in a grid view. It draws a
 * playhead marker over the current frame and a scrub marker that follows the pointer.
 * PrepareForProject must run first: it binds the project's frame collection, builds thumbnails and
 * frame numbers, hooks pointer events and registers for playhead notifications. Playhead moves
 * travel through CANotificationManager: clicks, hovering, ScrollToFrame and ScrollToTimeIndex post
 * "NotificationDidMovePlayhead", and the view scrolls itself when another sender posts it. Pointer
 * and scroll positions become frame indexes through itemWidth and the scroll viewer's horizontal
 * offset, and audio waveform slices come from each frame's position in the expanded frame list.
 */
using CommunityToolkit.WinUI;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using StopMotionStudio.Util;
using Microsoft.UI.Xaml.Markup;
using Microsoft.Windows.System;
using Stop_Motion_Studio;
using Stop_Motion_Studio.FrameEditor.Audio;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Graphics.Printing.PrintTicket;
using Windows.Storage.Streams;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAFrameByFrameView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Only mFrames raises this here, so bindings refresh when the collection instance is
        /// replaced.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given; the mFrames
        /// setter passes its name explicitly.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stays null until ItemsStackPanel_Loaded finds it as an ancestor of the item panel; the
        /// pointer, right-tap and centre-frame maths read its HorizontalOffset.
        /// </summary>
        private ScrollViewer scrollview;

        /// <summary>
        /// Set by PrepareForProject; UpdateAudio and ScrollToTimeIndex need it.
        /// </summary>
        private calvirix.stopmotionstudio.project.CAProject _project;
        private calvirix.stopmotionstudio.frameeditor.CAImageProducer? _imageProducer;
        /// <summary>
        /// Null until PrepareForProject runs, which ScrollToFrame and Scrollview_ViewChanged check
        /// before using it.
        /// </summary>
        private calvirix.stopmotionstudio.project.CAFrameList? _frameList;


        /// <summary>
        /// PrepareForProject assigns the project frame list's own observable collection here, so
        /// any change to it reaches CAFrameByFrameView_CollectionChanged.
        /// </summary>
        public ObservableCollection<calvirix.stopmotionstudio.project.CAFrame> mFrames
        {
            get { return _mFrames; }
            set { _mFrames = value;  
                OnPropertyChanged(nameof(mFrames));
            }
        }
        private ObservableCollection<calvirix.stopmotionstudio.project.CAFrame> _mFrames;


        /// <summary>
        /// Width of one frame cell, used to turn horizontal positions into indexes; for example,
        /// offset 140 plus x 35 gives 175 / 70 = 2, the third frame.
        /// </summary>
        private double itemWidth = 70.0;
        /// <summary>
        /// Index last hovered in QueryPointer; starting at -1 means the first valid hover always
        /// posts a notification.
        /// </summary>
        private int lastIndex = -1;

        /// <summary>
        /// Write-only, so a producer can be supplied before PrepareForProject, which otherwise
        /// creates its own.
        /// </summary>
        internal calvirix.stopmotionstudio.frameeditor.CAImageProducer? ImageProducer
        {
            set { _imageProducer = value; }
        }

        /// <summary>
        /// Supplies waveform data for a millisecond range; UpdateAudio reads it for each frame.
        /// </summary>
        public Stop_Motion_Studio.FrameEditor.Audio.CAAudioWaveDataProvider AudioWaveDataProvider = new CAAudioWaveDataProvider();

        public CAFrameByFrameView()
        {
            this.InitializeComponent();

            // Unregister notifications when the page is unloaded.
            this.Unloaded += FrameByFrame_Unloaded;
        }

        /// <summary>
        /// Removes the registration made in PrepareForProject, so a detached view stops reacting to
        /// playhead notifications.
        /// </summary>
        private void FrameByFrame_Unloaded(object sender, RoutedEventArgs e)
        {
            CANotificationManager.UnregisterObserver(this);
        }

        /// <summary>
        /// Passes straight through to the grid view.
        /// </summary>
        public bool CanReorderItems
        {
            get
            {
                return this.gridview.CanReorderItems;
            }
            set
            {
                this.gridview.CanReorderItems = value;
            }
        }

        /// <summary>
        /// Runs when the item panel loads, which is the first point where the scroll viewer exists.
        /// </summary>
        private void ItemsStackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            var panel = sender as ItemsStackPanel;
            this.scrollview = panel.GetFirstAncestorOfType<ScrollViewer>();
            // Container positions shift as the strip scrolls, so the playhead marker is placed
            // again after every view change.
            scrollview.ViewChanged += Scrollview_ViewChanged;
            if (calvirix.stopmotionstudio.util.CAUtil.IsMousePresent())
            {
                this.scrollview.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
            else
            {
                this.scrollview.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }

            // Turns off tab stops and focus on interaction for this control, the grid and the
            // scroller.
            this.IsTabStop = false;
            this.gridview.IsTabStop = false;
            this.gridview.AllowFocusOnInteraction = false;
            this.scrollview.IsTabStop = false;
            this.scrollview.AllowFocusOnInteraction = false;
        }

        /// <summary>
        /// Ignores its own posts and posts from any other CAFrameByFrameView, so frame strips don't
        /// bounce scrolls back and forth; it also does nothing while Opacity is 0.
        /// </summary>
        private void NotificationDidMovePlayhead(object sender, Dictionary<string, object> userData)
        {
            if (sender == this)
            {
                return;
            }
            if (sender is CAFrameByFrameView)
            {
                return;
            }
            if (this.Opacity == 0)
            {
                // Not visible. 
                return;
            }

            if (userData.ContainsKey("FRAME"))
            {
                CAFrame frame = (CAFrame)userData["FRAME"];
                this.ScrollToFrame(frame);
            }
        }

        /// <summary>
        /// Gives each shown frame the waveform slice for its time span; _project must be set.
        /// </summary>
        public void UpdateAudio()
        {
            if (AudioWaveDataProvider is null)
            {
                return;
            }

            List<CAFrame> expandedFrames = _project.GetFrameList().GetExpandedFrameList();
            double fps = _project.FPS;
            // fps is a double, so this is floating division: 12 fps gives about 83.33 ms per
            // frame.
            double fpsMS = 1000 / fps;
            foreach (CAFrame f in mFrames)
            {
                // The frame's first position in the expanded list sets its start; at 12 fps,
                // expanded index 3 with duration 2 spans 250 to 416.67, requested as 250 to 417
                // ms.
                double start = expandedFrames.IndexOf(f) * fpsMS;
                double end = start + (f.duration * fpsMS);
                // Floor and Ceiling widen the span outward to whole milliseconds.
                int startMS = (int)Math.Floor(start);
                int endMS = (int)Math.Ceiling(end);
                var wf = AudioWaveDataProvider.GetWaveformData(startMS, endMS);
                f.AudioWaveformData = wf;
            }
        }

        /// <summary>
        /// Setup the widget to display the frames of the project. 
        /// </summary>
        /// <param name="project"></param>
        public void PrepareForProject(calvirix.stopmotionstudio.project.CAProject project)
        {
            // Must run before any member that uses _project, _frameList or _imageProducer.
            this._project = project;
            this._frameList = this._project.GetFrameList();
            if (this._imageProducer is null)
            {
                _imageProducer = new calvirix.stopmotionstudio.frameeditor.CAImageProducer(this._project);
            }

            this.mFrames = this._project.GetFrameList().GetObservableCollection();
            // Frame numbers are 1-based and follow collection order.
            int i = 1;
            foreach (CAFrame f in this.mFrames)
            {
                f.ThumbImage = this._imageProducer.GetThumbnailImageForFrame(f);
                f.FrameNumber = i;
                i++;
            }

            // From here on, any add, remove or move renumbers the frames and refreshes audio and
            // thumbnails.
            this.mFrames.CollectionChanged += CAFrameByFrameView_CollectionChanged;

            // Event handlers
            this.gridview.PointerMoved += PlayheadMarker_PointerMoved;

            this.gridview.PointerEntered += Gridview_PointerEntered;
            this.gridview.PointerExited += Gridview_PointerExited;

            // NotificationDidMovePlayhead
            CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", NotificationDidMovePlayhead);
        }

        /// <summary>
        /// After any change, every frame is renumbered 1-based by its position and waveform slices
        /// are worked out again, because expanded positions shift.
        /// </summary>
        private void CAFrameByFrameView_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var f in this.mFrames)
            {
                for (int i = 0; i < this.mFrames.Count; i++)
                {
                    this.mFrames[i].FrameNumber = i + 1;
                }
            }
            this.UpdateAudio();

            switch (e.Action)
            {
                // Only added frames need new thumbnails; frames that are removed, moved or
                // replaced keep theirs.
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        CAFrame f = item as CAFrame;
                        f.ThumbImage = this._imageProducer.GetThumbnailImageForFrame(f);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// async void, so callers can't await it; the continuation after the delay may run off the
        /// UI thread, so the scroll is queued back on App.MainDispatcherQueue.
        /// </summary>
        public async void ScrollToFrameAsync(calvirix.stopmotionstudio.project.CAFrame frame)
        {
            // Wait half a second for animations to complete. 
            await Task.Delay(500).ContinueWith(t =>
            {
                App.MainDispatcherQueue.TryEnqueue(() =>
                {
                    this.ScrollToFrame(frame);
                });
            });

        }

        /// <summary>
        /// Makes the frame at index the list's playhead frame and moves the marker to that item's x
        /// position in the grid.
        /// </summary>
        private void SetPlayHeadToIndex(int index)
        {
            CAFrame frame = this._frameList.GetFrameAtIndex(index);
            this._frameList.FrameAtPlayhead = frame;
            GridViewItem container = this.gridview.ContainerFromItem(frame) as GridViewItem;
            // ContainerFromItem returns null for items with no realized container, and then the
            // marker is hidden instead of being placed.
            if (container != null)
            {
                Windows.Foundation.Point relativePosition = container
                                            .TransformToVisual(this.gridview)
                                            .TransformPoint(new Windows.Foundation.Point(0, 0));
                // Only X is taken from the item position, so the marker stays on the strip's row.
                TranslateTransform to = new()
                {
                    X = relativePosition.X,
                    Y = 0,
                };
                this.PlayheadMarker.RenderTransform = to;
                this.PlayheadMarker.Visibility = Visibility.Visible;
            }
            else
            {
                this.PlayheadMarker.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Jumps to a frame: clears the selection, scrolls it into view, moves the playhead and
        /// posts the notification; a frame not in the list (index -1) is ignored.
        /// </summary>
        public void ScrollToFrame(calvirix.stopmotionstudio.project.CAFrame frame)
        {
            if (_frameList is null)
            {
                return;
            }

            this.ClearSelection();
            int index = _frameList.GetIndexOfFrame(frame);
            if (index >= 0)
            {
                this.gridview.ScrollIntoView(frame);
                this.SetPlayHeadToIndex(index);
                // The sender is this, so this view's own handler ignores the post.
                CANotificationManager.PostNotification(this, "NotificationDidMovePlayhead", new Dictionary<string, object>() { { "FRAME", frame } });
            }
        }

        /// <summary>
        /// Turns milliseconds into an expanded-list index; 1500 ms at 12 fps gives 1.5 * 12 = 18.
        /// </summary>
        public void ScrollToTimeIndex(int timeIndex)
        {
            int fps = this._project.FPS;
            List<CAFrame> expandedFrames = _frameList.GetExpandedFrameList();
            int index = (int)((timeIndex * 0.001) * fps);
            // Times past the end are logged and ignored; unlike ScrollToFrame, this neither
            // scrolls the grid nor clears the selection.
            if (index >= expandedFrames.Count)
            {
                DLog.Debug("Time index out of range.");
                return;
            }

            CAFrame frame = expandedFrames[index];
            // An expanded-list index is not a grid index, so the frame is looked up again in the
            // frame list to place the marker.
            int unexpandedIndex = _frameList.GetIndexOfFrame(frame);

            this.SetPlayHeadToIndex(unexpandedIndex);
            // Besides the frame, listeners get its expanded index and the expanded total.
            CANotificationManager.PostNotification(this, "NotificationDidMovePlayhead", new Dictionary<string, object>() {
                { "FRAME", frame },
                {"EXPANDED_INDEX", index },
                {"EXPANDED_TOTAL_FRAMES", expandedFrames.Count }
            });
        }

        private void Scrollview_ViewChanged(object? sender, ScrollViewerViewChangedEventArgs e)
        {
            if (_frameList is null)
            {
                return;
            }

            // Re-places the marker from the stored playhead frame rather than from the scroll
            // position.
            this.SetPlayHeadToIndex(_frameList.GetIndexOfFrame(_frameList.FrameAtPlayhead));
        }

        public calvirix.stopmotionstudio.project.CAFrame GetCurrentFrameAtPlayhead()
        {
            // Estimates the frame under the viewport's centre; offset 700 and width 700 give (700
            // + 350 - 35) / 70 = 14.
            int index = (int)((this.scrollview.HorizontalOffset + (this.scrollview.ActualWidth / 2.0 - (this.itemWidth / 2.0))) / this.itemWidth);
            
            // Indexes past the end are clamped to the last frame; scrollview must already be
            // loaded.
            if (index > (_frameList.Count - 1))
            {
                index = _frameList.Count - 1;
                index = index < 0 ? 0 : index; 
            }

            return _frameList.GetFrameAtIndex(index);
        }

        private void Gridview_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Get the item that was clicked on. 
            Grid? grid = ((sender as ItemsControl).ContainerFromItem(e.ClickedItem) as GridViewItem).ContentTemplateRoot as Grid;
            CAFrame f = e.ClickedItem as CAFrame;
            // The clicked frame becomes the playhead, is posted, and then the marker is moved to
            // it.
            this._frameList.FrameAtPlayhead = f;

            CANotificationManager.PostNotification(this, "NotificationDidMovePlayhead", new Dictionary<string, object>() { { "FRAME", f } });
            this.SetPlayHeadToIndex(_frameList.GetIndexOfFrame(_frameList.FrameAtPlayhead));

            // Do not fire the selection if it's not in the selected items. 
            if (gridview.SelectedItems.Contains(f))
            {
                CANotificationManager.PostNotification(sender, "NotificationDidSelectFrame", new Dictionary<string, object>() { { "FRAME", f }, { "ELEMENT", grid } });
            }
        }


        /// <summary>
        /// Posts the stored playhead frame again, so the last posted frame is the playhead and not
        /// the last one hovered.
        /// </summary>
        private void Gridview_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            this.ScrubMarker.Visibility = Visibility.Collapsed;
            CAFrame f = _frameList.FrameAtPlayhead;
            CANotificationManager.PostNotification(this, "NotificationDidMovePlayhead", new Dictionary<string, object>() { { "FRAME", f } });
        }

        private void Gridview_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            this.ScrubMarker.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Attached to the grid view's PointerMoved in PrepareForProject; the position is taken
        /// relative to canvas.
        /// </summary>
        private void PlayheadMarker_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            PointerPoint ptrPt = e.GetCurrentPoint(this.canvas);
            QueryPointer(ptrPt);
        }

        /// <summary>
        /// Builds a text description of the pointer, moves ScrubMarker to the pointer's x, and
        /// posts a playhead move when the hovered index changes.
        /// </summary>
        private string QueryPointer(PointerPoint ptrPt)
        {
            string ptrInfo = "";
            switch (ptrPt.PointerDeviceType)
            {
                case PointerDeviceType.Mouse:
                    ptrInfo += "Pointer type: mouse";
                    break;
                case PointerDeviceType.Pen:
                    ptrInfo += "Pointer type: pen";
                    if (ptrPt.IsInContact)
                    {
                        ptrInfo += "Pressure: " + ptrPt.Properties.Pressure.ToString();
                        ptrInfo += "rotation: " + ptrPt.Properties.Orientation.ToString();
                        ptrInfo += "Tilt X: " + ptrPt.Properties.XTilt.ToString();
                        ptrInfo += "Tilt Y: " + ptrPt.Properties.YTilt.ToString();
                        ptrInfo += "Barrel button pressed: " + ptrPt.Properties.IsBarrelButtonPressed.ToString();
                    }
                    break;
                case PointerDeviceType.Touch:
                    ptrInfo += "Pointer type: touch";
                    ptrInfo += "rotation: " + ptrPt.Properties.Orientation.ToString();
                    ptrInfo += "Tilt X: " + ptrPt.Properties.XTilt.ToString();
                    ptrInfo += "Tilt Y: " + ptrPt.Properties.YTilt.ToString();
                    break;
                default:
                    ptrInfo += "Pointer type: n / a";
                    break;
            }

            // Pointer position turned into ScrubMarker coordinates for the text.
            Point p = this.canvas
                                  .TransformToVisual(this.ScrubMarker)
                                  .TransformPoint(new Point(ptrPt.Position.X, ptrPt.Position.Y));
            ptrInfo = ptrInfo 
                    + "Pointer Id: " + ptrPt.PointerId.ToString()
                    + "Pointer location(parent): " + ptrPt.Position.X.ToString()
                    + ", " + ptrPt.Position.Y.ToString()
                    + "Pointer location(screen): " + p.X.ToString()
                    + ", " + p.Y.ToString();
            // The scrub marker follows the pointer's x in canvas coordinates and stays at y 0.
            TranslateTransform to = new()
            {
                X = ptrPt.Position.X,
                Y = 0,
            };
            this.ScrubMarker.RenderTransform = to;

            // There's a big delay on getting for the entered / exited events on iOS, so just 
            // send a move playhead event... 
            if (scrollview != null)
            {
                // Adding the offset gives the content position; offset 210 and x 100 give 310 / 70
                // = 4, truncated.
                int index = (int)((this.scrollview.HorizontalOffset + ptrPt.Position.X) / this.itemWidth);
                // Posting only on a change avoids one post per pixel; this previews the hovered
                // frame without changing FrameAtPlayhead.
                if (index != lastIndex && index >= 0 && index < _frameList.Count)
                {
                    CAFrame f = _frameList.GetFrameAtIndex(index);
                    CANotificationManager.PostNotification(this, "NotificationDidMovePlayhead", new Dictionary<string, object>() { { "FRAME", f } });
                }
                // Recorded even when out of range, so going back to an earlier valid index posts
                // again.
                lastIndex = index;
            }
            return ptrInfo;
        }

        /// <summary>
        /// Covers the lowest to the highest selected index, including unselected frames between
        /// them; selecting 2, 5 and 3 gives start 2 and length 4.
        /// </summary>
        public StopMotionStudio.Util.NSRange GetSelectionRange()
        {
            // Make a list of all the selected indexes in the range. 
            List<int> selectedIndex = new List<int>();
            foreach (CAFrame frame in this.gridview.SelectedItems)
            {
                selectedIndex.Add(_frameList.GetIndexOfFrame(frame));
            }

            // Grab the range. 
            if (selectedIndex.Count == 0)
            {
                // With nothing selected, the range is the single playhead frame.
                return new StopMotionStudio.Util.NSRange(this._frameList.GetIndexOfFrame(this._frameList.FrameAtPlayhead), 1);
            }
            selectedIndex.Sort();
            int start = selectedIndex[0];
            int end = selectedIndex[selectedIndex.Count - 1];
            return new StopMotionStudio.Util.NSRange(start, 1 + end - start);
        }

        public void ClearSelection()
        {
            // Switching through None drops every selection, then Multiple is restored; nothing is
            // done when nothing is selected.
            if (this.gridview.SelectedItems.Count > 0)
            {
                this.gridview.SelectionMode = ListViewSelectionMode.None;
                this.gridview.SelectionMode = ListViewSelectionMode.Multiple;
            }
        }

        public void UpdateFrames(List<CAFrame> frames)
        {
            // The frames' images were stored again, so their thumbnails are read anew.
            foreach (CAFrame f in frames)
            {
                // Needs _imageProducer, which PrepareForProject or ImageProducer sets.
                f.ThumbImage = this._imageProducer.GetThumbnailImageForFrame(f);
            }
        }

        /// <summary>
        /// Shows or hides the "SelectedBorder" element in each changed item's template; items with
        /// no realized container are skipped.
        /// </summary>
        private void Gridview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var f in e.AddedItems)
            {
                var container = this.gridview.ContainerFromItem(f) as GridViewItem;
                if (container != null)
                {
                    Grid grid = container.ContentTemplateRoot as Grid;
                    var selected = grid?.FindName("SelectedBorder") as FrameworkElement;
                    selected.Visibility = Visibility.Visible;
                }
            }
            foreach (var f in e.RemovedItems)
            {
                var container = this.gridview.ContainerFromItem(f) as GridViewItem;
                if (container != null)
                {
                    Grid grid = container.ContentTemplateRoot as Grid;
                    var selected = grid?.FindName("SelectedBorder") as FrameworkElement;
                    selected.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Maps the tap's x to an index the same way hovering does, moves the marker there without
        /// posting a playhead move, and then posts a selection notification.
        /// </summary>
        private void Gridview_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            // Get the pointer position relative to the GridView
            Point mousePosition = e.GetPosition(this.gridview);
            if (scrollview != null)
            {
                int index = (int)((this.scrollview.HorizontalOffset + mousePosition.X) / this.itemWidth);
                if (index >= 0 && index < _frameList.Count)
                {
                    // Set the playhead index.
                    this.SetPlayHeadToIndex(index);

                    CAFrame f = _frameList.GetFrameAtIndex(index);
                    Grid? grid = (this.gridview.ContainerFromItem(f) as GridViewItem).ContentTemplateRoot as Grid;
                    // Select the frame if it's not already slected.
                    if (!gridview.SelectedItems.Contains(f))
                    {
                        this.gridview.SelectedItem = f;
                    }

                    CANotificationManager.PostNotification(sender, "NotificationDidSelectFrame", new Dictionary<string, object>() { { "FRAME", f }, { "ELEMENT", grid } });
                }
            }
        }

    }
}
