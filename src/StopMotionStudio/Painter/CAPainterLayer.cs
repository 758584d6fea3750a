/*
 * Defines the base Grid for one painter layer, plus two slider views for layer opacity and layer
 * rotation. A layer carries an ID, an optional name and a transform, which is kept on the element
 * that subclasses return from GetElementToTransform. Load reads a dictionary into that element and
 * Encode writes it back. Positions and sizes are stored as fractions of the canvas size, and
 * angles are stored in radians but held in degrees. Subclasses override virtual hooks for the
 * type, icon, default name, rasterizing and tap handling. GetLayerTransformMatrix turns the
 * element's transform into a 2D matrix relative to a canvas of a given size.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace StopMotionStudio.Painter
{
    public class CAPainterLayer : Grid, INotifyPropertyChanged
    {
        public enum CAAlignment
        {
            None = 0,
            Center = 1,
            VerticalCenter = 2,
            Top = 3,
            Botton = 4,
            Left = 5,
            Right = 6,
            HorizontalCenter = 7
        }

        public enum CAImageOrientation
        {
            Up = 0,
            Down = 1,
            Left = 2,
            Right = 3,
            UpMirrored = 4,
            DownMirrored = 5,
            LeftMirrored = 6,
            RightMirrored = 7,
        }

        public enum CAPainterLayerType
        {
            Drawing = 0,
            Image = 1,
            Text = 2,
            Shape = 3,
            Background = 4,
            Face3D = 5,
            GuideGrid = 6,
            GuideCurve = 7,
            GuideTVSafe = 8,
            GuideMediaImage = 9,
            GuideMediaVideo = 10,
            MediaImage = 11,
            GuideCameraInfo = 12,
            GuideLevel = 13,
            GuideAspect = 14,
            SolidColor = 15,
            GuideAspectMask = 16,
            GuideSocialMedia = 17,
            /// <summary>
            /// Erase has no explicit value, so it takes 18, one past GuideSocialMedia.
            /// </summary>
            Erase
        }

        public string mLayerID;
        protected string mName;
        private ImageSource _thumbnail;
        /// <summary>
        /// Keeps only the first dictionary passed to Load; later loads do not replace it.
        /// </summary>
        private Dictionary<string, object> mSavedDict;

        /// <summary>
        /// The canvas size the layer was created for; Load and Encode scale the stored fractions of
        /// position and size by it.
        /// </summary>
        protected CASize size;
        private double mAngle;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            //call PropertyChanged event raiser
            if (PropertyChanged != null)
            {
                //trigger event PropertyChanged
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public string LayerName
        {
            get
            {
                // A null or empty name falls back to the localized result of GetDefaultLayerName.
                if (mName == null || mName.Length == 0)
                {
                    return CALocalize.Localize(GetDefaultLayerName());
                }
                return mName;
            }
            set
            {
                // Names longer than 100 characters are cut to their first 100 before being stored
                // and announced.
                int MAX_LEN = 100;
                if (value.Length > MAX_LEN)
                {
                    value = value.Substring(0, MAX_LEN);
                }
                mName = value;
                OnPropertyChanged("LayerName");
            }
        }
        
        /// <summary>
        /// Reads GetLayerIcon on each access and raises no change notification.
        /// </summary>
        public CAIconProvider.CAIcon LayerIcon
        {
            get
            {
                return GetLayerIcon();
            }
         }

        public ImageSource Thumbnail
        {
            get
            {
                return _thumbnail;
            } 
            set
            {
                _thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// Every new layer gets a fresh ID and a Grid sized to the canvas; Load may later replace
        /// the ID.
        /// </summary>
        public CAPainterLayer(CASize size)
        {
            this.size = size;
            mLayerID = CAUtil.createUUID();
            Width = size.Width;
            Height = size.Height;
        }

        /// <summary>
        /// The base layer reports a double tap as handled, while HandleTapped below reports a
        /// single tap as not handled.
        /// </summary>
        public virtual bool HandleDoubleTapped()
        {
            return true;
        }

        protected void EncodeDefault()
        {

        }

        /// <summary>
        /// The angle is stored even when there is no element to rotate, so GetAngle and Encode
        /// still see it.
        /// </summary>
        public virtual void SetAngle(double angle)
        {
            mAngle = angle;
            FrameworkElement element = GetElementToTransform();
            if (element != null)
            {
                // Rotation pivots around the element's middle; for example, a 200x100 element
                // pivots at (100, 50).
                element.CenterPoint = new System.Numerics.Vector3((float)(element.Width * 0.5), (float)(element.Height * 0.5), 1);
                element.Rotation = (float)angle;
            }
        }

        public double GetAngle()
        {
            return mAngle;
        }

        /// <summary>
        /// Subclasses return the element that carries the layer's position, size and rotation;
        /// SetAngle and SetVerticalAlignment do nothing when it is null.
        /// </summary>
        public virtual FrameworkElement GetElementToTransform()
        {
            return null;
        }

        public virtual async Task Load(Dictionary<string, object> dict)
        {
            if (mSavedDict == null)
            {
                mSavedDict = dict;
            }
            // A dictionary without layer-id gets a new ID rather than keeping the one made in the
            // constructor.
            if (dict.ContainsKey("layer-id"))
            {
                mLayerID = dict["layer-id"] as string;
            } else
            {
                mLayerID = CAUtil.createUUID();
            }
            // Missing opacity and hidden keys reset the layer to fully opaque and visible, so no
            // earlier state survives a reload.
            if (dict.ContainsKey("opacity"))
            {
                float opacity = (float)Convert.ToDouble(dict["opacity"]);
                Opacity = opacity;
            } else
            {
                Opacity = 1;
            }
            if (dict.ContainsKey("hidden"))
            {
                if ((bool)dict["hidden"])
                {
                    Visibility = Visibility.Collapsed;
                } else
                {
                    Visibility = Visibility.Visible;
                }
            } else
            {
                Visibility = Visibility.Visible;
            }
            FrameworkElement element = GetElementToTransform();
            // The stored center is normalized, with (0.5, 0.5) at the canvas middle, while
            // Translation is a pixel offset from that middle; on a 1000x500 canvas, center (0.75,
            // 0.5) becomes Translation (250, 0).
            if (dict.ContainsKey("center"))
            {
                List<object> center = new List<object>((object[])dict["center"]);
                double x = Convert.ToDouble(center[0]);
                double y = Convert.ToDouble(center[1]);
                x = (x - 0.5) * this.size.Width;
                y = (y - 0.5) * this.size.Height;
                element.Translation = new System.Numerics.Vector3((float)x, (float)y, 1);
            }
            // Scale is a fraction of the canvas size applied to the element's Width and Height,
            // not to its Scale property, and scaleY, when present, overrides the vertical factor;
            // scale 0.5 on 1000x500 gives 500x250.
            if (dict.ContainsKey("scale"))
            {
                double scale = Convert.ToDouble(dict["scale"]);
                double scaleY = scale;
                if (dict.ContainsKey("scaleY"))
                {
                    scaleY = Convert.ToDouble(dict["scaleY"]);
                }
                element.Width = this.size.Width * scale;
                element.Height = this.size.Height * scaleY;
            }
            if (dict.ContainsKey("angle"))
            {
                // Stored radians become degrees for SetAngle, so pi/2 becomes 90.
                double angle = Convert.ToDouble(dict["angle"]) * (180 / Math.PI);
                SetAngle(angle);
            }
            if (dict.ContainsKey("layer-name"))
            {
                // Unlike the LayerName setter, this skips the 100-character cut and raises no
                // change notification.
                mName = (string)dict["layer-name"];
            }
        }

        public virtual async Task<Dictionary<string, object>> Encode(bool withData=false)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("layer-type", (int)GetPainterLayerType());
            dict.Add("layer-id", mLayerID);
            dict.Add("opacity", Opacity);
            // Hidden means Collapsed, which is the same mapping Load applies in reverse.
            dict.Add("hidden", this.Visibility == Visibility.Collapsed);
            FrameworkElement element = GetElementToTransform();
            // Reverses Load's center mapping by adding half the canvas size to the translation;
            // Translation (250, 0) on 1000x500 gives (750, 250), which EncodeWithCanvasSize then
            // converts to the stored form.
            CAPoint center = new CAPoint(element.Translation.X + (float)this.size.Width * 0.5f, element.Translation.Y + (float)this.size.Height * 0.5f);
            dict.Add("center", center.EncodeWithCanvasSize(this.size));
            dict.Add("width", 1);
            dict.Add("height", 1);
            // Folds the element's Scale property into the width ratio, so a 500-wide element with
            // Scale.X 2 on a 1000-wide canvas encodes 1.0; Load reads scale and scaleY but not
            // scaleX.
            dict.Add("scale", element.Width * element.Scale.X / this.size.Width);
            dict.Add("scaleX", element.Width * element.Scale.X / this.size.Width);
            dict.Add("scaleY", element.Height * element.Scale.Y / this.size.Height);
            // Degrees back to radians, mirroring Load.
            double angle = this.GetAngle() * Math.PI / 180.0;
            dict.Add("angle", angle);
            // The name is written only when one was set, so the localized default name is never
            // stored.
            if (mName != null)
            {
                dict.Add("layer-name", mName);
            }
            return dict;
        }

        public virtual async Task<CanvasRenderTarget> Rasterize()
        {
            return null;
        }

        public virtual CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.Drawing;
        }

        public void SetVerticalAlignment(CAAlignment alignment)
        {
            FrameworkElement element = GetElementToTransform();
            if (element == null)
            {
                return;
            }
            // Center resets both axes, and HorizontalCenter and VerticalCenter each reset one
            // axis. Top, Botton, Left and Right move a third of the canvas height from the middle,
            // so on 1000x500 they shift by 165 pixels. None leaves the element unchanged.
            switch (alignment)
            {
                case CAAlignment.Center:
                    element.Translation = new System.Numerics.Vector3(0, 0, 1);
                    break;
                case CAAlignment.Botton:
                    element.Translation = new System.Numerics.Vector3(element.Translation.X, (float)(this.size.Height * 0.33), 1);
                    break;
                case CAAlignment.Top:
                    element.Translation = new System.Numerics.Vector3(element.Translation.X, -(float)(this.size.Height * 0.33), 1);
                    break;
                case CAAlignment.Right:
                    element.Translation = new System.Numerics.Vector3((float)(this.size.Height * 0.33), element.Translation.Y, 1);
                    break;
                case CAAlignment.Left:
                    element.Translation = new System.Numerics.Vector3(-(float)(this.size.Height * 0.33), element.Translation.Y, 1);
                    break;
                case CAAlignment.HorizontalCenter:
                    element.Translation = new System.Numerics.Vector3(0, element.Translation.Y, 1);
                    break;
                case CAAlignment.VerticalCenter:
                    element.Translation = new System.Numerics.Vector3(element.Translation.X, 0, 1);
                    break;
            }
        }

        /// <summary>
        /// Disabling only stops hit testing; the layer stays visible.
        /// </summary>
        public virtual void SetEnabled(bool v)
        {
            IsHitTestVisible = v;
        }

        public CAAlignment getVerticalAlignment()
        {
            return CAAlignment.None;
        }

        public virtual void SetTranslation(double x, double y, double scale, double angle)
        {
            
        }

        /// <summary>
        /// Moves the pivot at CenterPoint to the origin, scales, rotates and moves it back, then
        /// shifts it so the pivot lands at (canvasWidth/2 + translateX, canvasHeight/2 +
        /// translateY). System.Numerics uses row vectors, so the product applies left to right.
        /// </summary>
        public Matrix3x2 GetLayerTransformMatrix(float canvasWidth, float canvasHeight)
        {
            UIElement v = GetElementToTransform();
            float centerX = v.CenterPoint.X;
            float centerY = v.CenterPoint.Y;
            float translateX = v.Translation.X;
            float translateY = v.Translation.Y;
            float scaleX = v.Scale.X;
            float scaleY = v.Scale.Y;
            // Degrees to radians; 0.0174532925 is pi/180.
            float radians = v.Rotation * 0.0174532925f;

            float viewCenterX = canvasWidth / 2;
            float viewCenterY = canvasHeight / 2;

            Matrix3x2 t1 = Matrix3x2.CreateTranslation(-centerX, -centerY);
            Matrix3x2 s = Matrix3x2.CreateScale(scaleX, scaleY);
            Matrix3x2 r = Matrix3x2.CreateRotation(radians);
            Matrix3x2 t2 = Matrix3x2.CreateTranslation(centerX, centerY);
            Matrix3x2 t3 = Matrix3x2.CreateTranslation(viewCenterX + translateX - centerX, viewCenterY + translateY - centerY);

            return t1 * s * r * t2 * t3;
        }

        /// <summary>
        /// The base thumbnail is the layer's icon drawn in white on a transparent background at the
        /// requested size; subclasses can override this to render their content instead.
        /// </summary>
        public virtual async Task<ImageSource> RenderThumbnail(int width, int height)
        {
            var iconProvider = new CAIconProvider();
             return await iconProvider.GetIcon(this.GetLayerIcon(), Colors.White, new CASize(width, height), Colors.Transparent);
        }

        /// <summary>
        /// Regenerates Thumbnail at 100x100; as an async void method, it returns to the caller
        /// before the thumbnail is ready.
        /// </summary>
        protected async void OnPropertyChanged()
        {
            this.Thumbnail = await this.RenderThumbnail(100, 100);
        }

        public virtual CAIconProvider.CAIcon GetLayerIcon()
        {
            return CAIconProvider.CAIcon.Drawing;
        }
        
        public virtual string GetDefaultLayerName()
        {
            return "Layer";
        }

        public virtual bool CanCopy()
        {
            return true;
        }

        public virtual bool CanDelete()
        {
            return true;
        }

        public virtual bool HandleTapped()
        {
            return false;
        }

        /// <summary>
        /// Releases the Win2D canvases the layer draws with, so their device resources go with
        /// the layer once it leaves the view.
        /// </summary>
        public void ReleaseCanvases()
        {
            ReleaseCanvases(this);
        }

        private static void ReleaseCanvases(DependencyObject parent)
        {
            // Walks from the last child to the first, so earlier indices stay valid if a removal
            // shrinks the child list; it does not descend into a CanvasControl's own children.
            for (int i = VisualTreeHelper.GetChildrenCount(parent) - 1; i >= 0; i--)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl canvas)
                {
                    canvas.RemoveFromVisualTree();
                }
                else
                {
                    ReleaseCanvases(child);
                }
            }
        }
    }

    /// <summary>
    /// A slider from 0 to 1 in steps of 0.1 that forwards each change to the action given to
    /// SetAction; cancel and commit do nothing.
    /// </summary>
    class CAPainterLayerOpacitySelectionView : CASliderSelectionViewControl, ICAConfigurationCancelable
    {
        Action<double> mAction;

        public CAPainterLayerOpacitySelectionView()
        {
            InitializeComponent();
            Title = CALocalize.Localize("Opacity");
            Icon = CAIconProvider.CAIcon.Opacity;
            mMinimumValue = 0.0;
            mMaximumValue = 1.0;
            mStepValue = 0.1;
            mValue = 1.0;
            mIsContinous = true;
            List<CASelectionItem> items = new List<CASelectionItem>();
            // Eleven labelled marks from 0% to 100%; each mark's value is i * 0.1, so the
            // 100% label sits at 1.0.
            for (int i=0; i < 11; i++)
            {
                CASelectionItem item = new CASelectionItem((float)(i*0.1));
                item.SetName(string.Format("{0}%", i*10));
                items.Add(item);
            }
            SetSelectionItems(items);
            SetSelectedValue(mValue);
            // The delegate is looked up at each change, so SetAction must run before the first
            // change but may run after construction.
            base.DidChangeBlock = (value) => {
                mAction(value);
            };
        }
        internal void SetOpacity(double opacity)
        {
            SetSelectedValue(opacity, false);
        }

        public void SetAction(Action<double> action)
        {
            mAction = action;
        }

        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
        }
    }

    class CAPainterLayerRotationSelectionView : CASliderSelectionViewControl, ICAConfigurationCancelable
    {
        Action<double> mAction;
        /// <summary>
        /// The default range is -180 to 180 degrees.
        /// </summary>
        public CAPainterLayerRotationSelectionView() : this(-180.0f, 180.0f, CAIconProvider.CAIcon.Rotate, CALocalize.Localize("Rotate"))
        {

        }

        public CAPainterLayerRotationSelectionView(float min, float max, CAIconProvider.CAIcon icon, string label)
        {
            InitializeComponent();
            Icon = icon;
            Title = label;
            mMinimumValue = min;
            mMaximumValue = max;
            mStepValue = 10.0;
            mValue = 0.0;
            mIsContinous = true;
            // Counts the steps across the range; for the default range, (180 - -180) / 10 = 36,
            // which gives 37 marks including both ends.
            int STEP_COUNT = (int)((mMaximumValue - mMinimumValue) / mStepValue);
            List<CASelectionItem> items = new List<CASelectionItem>();
            for (int i=0; i <= STEP_COUNT; i++)
            {
                // Each mark's value is its index rather than its degree value, so in the default
                // range mark 18 stands for 0 degrees.
                CASelectionItem item = new CASelectionItem(i);
              
                // Positive labels get a plus sign, while zero and negative labels show as they
                // are, for example -10, 0 and +10.
                if ((int)(mMinimumValue + i * mStepValue) <= 0)
                {
                    item.SetName(string.Format("{0}", (int)(mMinimumValue + i * mStepValue)));
                }
                else
                {
                    item.SetName(string.Format("+{0}", (int)(mMinimumValue + i * mStepValue)));
                }
                items.Add(item);
            }
            SetSelectionItems(items);
            SetSelectedValue(mValue);
            base.DidChangeBlock = (value) => {
                mAction(value);
            };
        }
        internal void SetRotation(double rotation)
        {
            SetSelectedValue(rotation, false);
        }

        public void SetAction(Action<double> action)
        {
            mAction = action;
        }

        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
        }
    }
}
