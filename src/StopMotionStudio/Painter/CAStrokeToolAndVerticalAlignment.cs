/*
 * Holds three painter parts. The first is a selection view that lists alignment choices and passes
 * each pick to a callback. The second is a stroke: a list of points drawn as a chain of quadratic
 * Béziers that can be moved, scaled or transformed, and written to or read from dictionaries
 * relative to a canvas size. The third is a tool state holding a type, colour, alpha and width.
 * SetAction must be called on the view before the user picks an item, because the change handler
 * invokes the stored callback directly.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using Windows.UI;

namespace StopMotionStudio.Painter
{
    class CAPainterVerticalAlignmentSelectionView : CASelectionViewControl, Stop_Motion_Studio.Configuration.ICAConfigurationCancelable
    {
        /// <summary>
        /// Receives the alignment the user picks; set through SetAction.
        /// </summary>
        private Action<CAPainterLayer.CAAlignment> mAction;

        public CAPainterVerticalAlignmentSelectionView()
        {
            this.InitializeComponent();

            this.Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.TextAlignmentVerticalCenter;
            this.Title = CALocalize.LocalizedString("Alignment");

            this.Prepare();
        }

        /// <summary>
        /// Builds seven items: None, three vertical alignments and three horizontal ones. Each
        /// item's identifier is the alignment value itself, which the change handler casts back.
        /// </summary>
        private async void Prepare()
        {
            List<StopMotionStudio.Configuration.CASelectionItem> items = new List<StopMotionStudio.Configuration.CASelectionItem>();

            var iconProvider = new Stop_Motion_Studio.Util.CAIconProvider();

            CASelectionItem itemNone = new CASelectionItem(CAPainterLayer.CAAlignment.None, null, CALocalize.LocalizedString("None"), null);
            itemNone.Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.TextAlignmentVerticalNone;
            items.Add(itemNone);

            CASelectionItem itemTop = new CASelectionItem(CAPainterLayer.CAAlignment.Top, null, CALocalize.LocalizedString("Align Top"), null);
            itemTop.Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.TextAlignmentVerticalTop;
            items.Add(itemTop);

            CASelectionItem itemVerticalCenter = new CASelectionItem(CAPainterLayer.CAAlignment.VerticalCenter, null, CALocalize.LocalizedString("Align Center"), null);
            itemVerticalCenter.Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.TextAlignmentVerticalCenter;
            items.Add(itemVerticalCenter);

            CASelectionItem itemBottom = new CASelectionItem(CAPainterLayer.CAAlignment.Botton, null, CALocalize.LocalizedString("Align Bottom"), null);
            itemBottom.Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.TextAlignmentVerticalBottom;
            items.Add(itemBottom);

            CASelectionItem itemLeft = new CASelectionItem(CAPainterLayer.CAAlignment.Left, null, CALocalize.LocalizedString("Align Left"), null);
            itemLeft.Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.AlignmentHorizontalLeft;
            items.Add(itemLeft);

            CASelectionItem itemHorizontalCenter = new CASelectionItem(CAPainterLayer.CAAlignment.HorizontalCenter, null, CALocalize.LocalizedString("Align Center"), null);
            itemHorizontalCenter.Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.AlignmentHorizontalCenter;
            items.Add(itemHorizontalCenter);

            CASelectionItem itemRight = new CASelectionItem(CAPainterLayer.CAAlignment.Right, null, CALocalize.LocalizedString("Align Right"), null);
            itemRight.Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.AlignmentHorizontalRight;
            items.Add(itemRight);

            this.SetItems(items);

            this.DidChangeBlock = (name) =>
            {
                // The identifier was stored as a CAAlignment in Prepare, so this cast recovers the
                // chosen value.
                CAPainterLayer.CAAlignment newAlignment = (CAPainterLayer.CAAlignment)name.Identifier;
                this.mAction.Invoke(newAlignment);
            };
        }

        public void SetAction(Action<CAPainterLayer.CAAlignment> action)
        {
            this.mAction = action;
        }

        public void SetAlignment(CAPainterLayer.CAAlignment alignment)
        {
            this.SetSelectedIdentifier(alignment);
        }

        /// <summary>
        /// Picks are forwarded at once through the callback, so there is nothing to roll back or
        /// commit here.
        /// </summary>
        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
        }
    }

    public class CAStroke
    {
        private List<CAPoint> points = new List<CAPoint>();
        public Windows.UI.Color Color;
        public double Width;

        public bool IsFill;
        public CAPoint FillPoint;

        public CAStroke()
        {

        }

        /// <summary>
        /// Rebuilds the point list from the transformed points. Width is scaled by the length of
        /// the matrix's first column, which is the x-axis scale. A uniform scale of 2 turns width 5
        /// into 10, while a pure rotation leaves it unchanged. A non-uniform scale uses only the x
        /// factor.
        /// </summary>
        public void ApplyTransform(System.Numerics.Matrix3x2 matrix)
        {
            var newPoints = new List<CAPoint>();

            foreach (CAPoint p in this.points)
            {
                var newPoint = Vector2.Transform(p.AsVector2, matrix);
                newPoints.Add(new CAPoint(newPoint.X, newPoint.Y));
            }

            this.points = newPoints;

            Vector2 vec = new Vector2(matrix.M11, matrix.M12);
            float xScale = vec.Length();

            this.Width *= xScale;
        }

        /// <summary>
        /// Translates every point by p; the width is left as it is.
        /// </summary>
        public void MoveBy(CAPoint p)
        {
            var newPoints = new List<CAPoint>();

            foreach (CAPoint point in this.points)
            {
                CAPoint newP = new CAPoint(point.X + p.X, point.Y + p.Y);
                newPoints.Add(newP);
            }

            this.points = newPoints;
        }

        /// <summary>
        /// Scales around center. With scale 2 and center (10,10), the point (15,10) moves to
        /// (20,10), and the width doubles through ApplyTransform.
        /// </summary>
        public void ScaleBy(float scale, System.Numerics.Vector2 center)
        {
            var matrix = Matrix3x2.CreateScale(scale, center);
            this.ApplyTransform(matrix);
        }

        public void AddPoint(CAPoint p)
        {
            this.points.Add(p);
        }

        /// <summary>
        /// Point 0 starts the figure, then each following pair is read as a control point and an
        /// end point. With four points, one curve runs from p0 through control p1 to p2, and p3 is
        /// ignored because 4 is not less than 4. With no points, the builder is returned without a
        /// figure.
        /// </summary>
        public CanvasPathBuilder Path(ICanvasResourceCreator canvas)
        {
            var path = new CanvasPathBuilder(canvas);

            if (points.Count > 0)
            {
                path.BeginFigure(points[0].AsVector2);

                for (int i=1; (i+1) < points.Count; i+=2)
                {
                    Vector2 control = points[i].AsVector2;
                    Vector2 point = points[i+1].AsVector2;
                    path.AddQuadraticBezier(control, point);
                }

                path.EndFigure(CanvasFigureLoop.Open);
            }

            return path;
        }

        public CAStroke(Dictionary<string, object> dict, CASize canvasSize)
        {
            // Each entry of "points" is itself an array that CAPoint converts using the canvas
            // size.
            var jsonPoints = new List<object>((object[])dict["points"]);

            for (int i=0; i < jsonPoints.Count; i++)
            {
                CAPoint p = new CAPoint(new List<object>((object[])(jsonPoints[i])), canvasSize);
                this.points.Add(p);
            }

            this.Color = CAColor.GetColorFromDictonary(dict["color"] as Dictionary<string, object>);

            this.Width = Convert.ToDouble(dict["width"]);

            // Fix for old format
            this.Width = (Width * canvasSize.Width) / 960.0;

            // When present, a normalized width overrides the legacy value and is scaled by the
            // shorter canvas side: 0.01 on 1920×1080 gives 10.8.
            if (dict.ContainsKey("normalizedWidth"))
            {
                this.Width = Convert.ToDouble(dict["normalizedWidth"]);
                this.Width = this.Width * Math.Min(canvasSize.Width, canvasSize.Height);
            }
        }

        /// <summary>
        /// Writes both width forms. Because "normalizedWidth" is always written here, reading the
        /// dictionary back takes the normalized branch, and the 960-based rescale of "width" does
        /// not apply. For example, width 10.8 on 1920×1080 is stored as normalizedWidth 0.01.
        /// </summary>
        public Dictionary<string, object> Encode(CASize canvasSize)
        {
            Dictionary<string, object> layerDic = new Dictionary<string, object>();
            {
                List<object> points = new List<object>();
                for (int i = 0; i < this.points.Count; i++)
                {
                    CAPoint point = this.points[i];
                    points.Add(point.EncodeWithCanvasSize(canvasSize));
                }
                layerDic.Add("points", points);
                layerDic.Add("color", CAColor.GetDictionaryForColor(this.Color));

                float minSideSize = (float)Math.Min(canvasSize.Width, canvasSize.Height);
                float normalizedWidth = (float)(this.Width / minSideSize);
                
                layerDic.Add("normalizedWidth", normalizedWidth);
                layerDic.Add("width", this.Width);
            }

            return layerDic;
        }
    }

    public class CATool : INotifyPropertyChanged
    {
        public enum CAToolType
        {
            CAToolTypePaint,
            CAToolTypeEraser,
            CAToolTypeSelection,
            CAToolTypeReveal,
            CAToolTypeConceal,
            CAToolTypeFill,
            CAToolTypeZoom,
            CAToolTypePan
        };

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private CAToolType _type;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; color, alpha and width are
        /// plain fields and never notify.
        /// </summary>
        public CAToolType Type
        {
            get => _type;
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged();
                }
            }
        }

        public Windows.UI.Color color = Microsoft.UI.Colors.Red;
        public float alpha = 1;
        public int width = 5;

        public CATool()
        {

        }

        /// <summary>
        /// Maps alpha from the 0–1 range to a byte; the cast truncates, so an alpha of 0.5 gives
        /// 127.
        /// </summary>
        public Windows.UI.Color GetColorWithAlpha()
        {
            return Color.FromArgb((byte)(this.alpha * 255), this.color.R, this.color.G, this.color.B);
        }

        public void SetColor(Windows.UI.Color color)
        {
            this.color = color;
        }

        public void SetAlpha(float alpha)
        {
            this.alpha = alpha;
        }

        public void SetWidth(int width)
        {
            this.width = width;
        }

        public CAToolType GetBrushType()
        {
            return this.Type;
        }

        /// <summary>
        /// Goes through the Type setter, so a change here also raises PropertyChanged.
        /// </summary>
        public void SetBrushType(CAToolType type)
        {
            this.Type = type;
        }
    };
}
