/*
 * Draws a social-media safe-area guide: a centered 9:16 frame, an optional dark matte outside it,
 * outlined and tinted zones for the chosen platform, and an optional platform caption. One
 * routine, DrawSocialMediaLogic, does all drawing into any Win2D drawing session, so the on-screen
 * CanvasControl and the offscreen RenderToBitmap used for thumbnails produce the same picture at
 * different sizes. Zones are stored as fractional insets of the frame and mapped to pixels by
 * SocialMediaZone.ToRect. The property setters, Reset, Load and size changes all go through
 * UpdateUI, which invalidates the canvas and raises a property change. Encode writes the same four
 * keys that Load reads.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json.Serialization;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Painter;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Capture;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.UI;
using static StopMotionStudio.Painter.CAPainterLayer;
using Point = Windows.Foundation.Point;
using Rect = Windows.Foundation.Rect;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    /// <summary>
    /// Left, Top, Right and Bottom are each the fraction of the frame cut away on that side, so a
    /// zone's extent on an axis is one minus the two opposite insets.
    /// </summary>
    internal struct SocialMediaZone
    {
        public string Label;
        public double Left, Top, Right, Bottom;

        /// <summary>
        /// Example: r = (0, 0, 900, 1600) with Top=0.8 and the other insets 0 gives (0, 1280, 900,
        /// 320). Insets that add up to more than 1 on one axis would give a negative size.
        /// </summary>
        public Rect ToRect(Rect r)
        {
            return new Rect(
                r.X + Left * r.Width,
                r.Y + Top * r.Height,
                (1 - Left - Right) * r.Width,
                (1 - Top - Bottom) * r.Height);
        }
    }

    public class CAPainterGuideSocialMediaLayer : CAPainterLayer
    {
        #region Pre-defined Geometry Data

        // Higher alpha for matting (keeps the outer part dark)
        private static readonly Color MatteColor = Color.FromArgb(140, 0, 0, 0);

        /// <summary>
        /// Every table has a top bar and a bottom bar spanning the full frame width, plus one or
        /// two side panels spanning the full height. Where bars and panels overlap, the corners are
        /// tinted twice and look darker.
        /// </summary>
        private static readonly SocialMediaZone[] ZonesTikTok = {
            new SocialMediaZone { Label="Top Bar",    Top=0.0,    Bottom=0.9317708333333333, Left=0,    Right=0   },
            new SocialMediaZone { Label="Bottom Bar", Top=0.8088541666666667, Bottom=0,            Left=0,    Right=0   },
            new SocialMediaZone { Label="Right Panel",Top=0,       Bottom=0, Left=0.8703703703703703, Right=0}
        };

        private static readonly SocialMediaZone[] ZonesInstagramReels = {
            new SocialMediaZone { Label="Top Bar",    Top=0.0,    Bottom=0.94375, Left=0,    Right=0   },
            new SocialMediaZone { Label="Bottom Bar", Top=0.8072916666666666, Bottom=0,            Left=0,    Right=0   },
            new SocialMediaZone { Label="Right Panel",Top=0,       Bottom=0, Left=0.8888888888888888, Right=0}
        };

        private static readonly SocialMediaZone[] ZonesYouTubeShorts = {
            new SocialMediaZone { Label="Top Bar",    Top=0.0,    Bottom=0.85, Left=0,    Right=0   },
            new SocialMediaZone { Label="Bottom Bar", Top=0.65, Bottom=0,            Left=0,    Right=0   },
            new SocialMediaZone { Label="Right Panel",Top=0,       Bottom=0, Left=0.8222222222222222, Right=0}
        };

        /// <summary>
        /// The two bars are mirror images, and so are the two side panels, so each strip takes the
        /// same fraction at both ends.
        /// </summary>
        private static readonly SocialMediaZone[] ZonesUniversal = {
            new SocialMediaZone { Label="Top Bar",    Top=0.0,    Bottom=0.8645833333333334, Left=0,    Right=0   },
            new SocialMediaZone { Label="Bottom Bar", Top=0.8645833333333334, Bottom=0,            Left=0,    Right=0   },
            new SocialMediaZone { Label="Left Panel", Top=0,       Bottom=0, Left=0,   Right=0.9166666666666666},
            new SocialMediaZone { Label="Right Panel",Top=0,       Bottom=0, Left=0.9166666666666666, Right=0}
        };

        #endregion

        #region State & Properties

        private SocialMediaPlatform _platform;
        private CanvasControl _win2DCanvas;
        private Windows.UI.Color _gridColor = Colors.Red;
        /// <summary>
        /// Zone fills use this alpha with the grid color's RGB, while outlines use _gridColor
        /// unchanged.
        /// </summary>
        private const byte ZoneAlpha = 80;

        private bool _isLabelEnabled = true;
        private bool _isMattingEnabled = true;

        public CAPainterGuideSocialMediaLayer(CASize size) : base(size)
        {
            SetupLayer();
        }

        /// <summary>
        /// The canvas ignores hit testing so input reaches whatever lies beneath the guide, and
        /// every SizeChanged redraws at the new size.
        /// </summary>
        private void SetupLayer()
        {
            this.Background = new SolidColorBrush(Colors.Transparent);
            _win2DCanvas = new CanvasControl
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                IsHitTestVisible = false
            };
            _win2DCanvas.Draw += OnDraw;
            this.Children.Add(_win2DCanvas);
            this.SizeChanged += (s, e) => UpdateUI();
        }

        #endregion

        #region Rendering Logic

        /// <summary>
        /// Clearing first gives both a redraw and a fresh offscreen target a transparent start; a
        /// non-positive size leaves only that cleared surface. The matte is drawn before the
        /// outline so the frame edge stays on top of it.
        /// </summary>
        private void DrawSocialMediaLogic(CanvasDrawingSession ds, double width, double height, float lineWidth = 2.0f)
        {
            ds.Clear(Colors.Transparent);
            if (width <= 0 || height <= 0) return;

            // 1. Calculate 100% scale 9:16 rect
            Rect margin = GetCentered9x16Rect(width, height);

            // 2. Draw Matte
            if (_isMattingEnabled)
            {
                DrawMatte(ds, width, height, margin);
            }

            // 3. Draw Outline
            ds.DrawRectangle(margin, _gridColor, lineWidth);

            // 4. Draw Zones & Labels
            var zones = GetZonesForPlatform(_platform);
            // For example, red (255, 0, 0) becomes ARGB (80, 255, 0, 0).
            var transparentFill = Windows.UI.Color.FromArgb(ZoneAlpha, _gridColor.R, _gridColor.G, _gridColor.B);

            foreach (var zone in zones)
            {
                Rect zr = zone.ToRect(margin);
                ds.FillRectangle(zr, transparentFill);
                ds.DrawRectangle(zr, _gridColor, lineWidth);
            }

            if (_isLabelEnabled)
            {
                // Label size follows the width being drawn, so exported
                // thumbnails keep the on-screen proportion.
                float labelSize = (float)(width * 0.02);
                // A 1080-wide target gives a 21.6 font, and the caption is placed 8 units inside
                // the frame's top-left corner.
                using (var format = new CanvasTextFormat { FontSize = labelSize, WordWrapping = CanvasWordWrapping.NoWrap }){
                    ds.DrawText(GetPlatformLabel(_platform), (float)margin.X + 8, (float)margin.Y + 8, _gridColor, format);
                }
            }
        }

        /// <summary>
        /// Fits the largest 9:16 rectangle into the canvas and centers it. A wider canvas keeps the
        /// full height, e.g. 1920x1080 gives 607.5x1080 at left 656.25. Otherwise the full width is
        /// kept, e.g. 900x2000 gives 900x1600 at top 200.
        /// </summary>
        private static Rect GetCentered9x16Rect(double canvasW, double canvasH)
        {
            double targetRatio = 9.0 / 16.0;
            double w, h;

            if (canvasW / canvasH > targetRatio)
            {
                h = canvasH;
                w = h * targetRatio;
            }
            else
            {
                w = canvasW;
                h = w / targetRatio;
            }

            double left = (canvasW - w) / 2.0;
            double top = (canvasH - h) / 2.0;

            return new Rect(left, top, w, h);
        }

        /// <summary>
        /// The left and right strips span the full height, but the top and bottom strips span only
        /// the frame width, so the four never overlap and the matte darkness stays even. A side
        /// with no room is skipped.
        /// </summary>
        private static void DrawMatte(CanvasDrawingSession ds, double w, double h, Rect inner)
        {
            // Four rects defining the matte area outside the inner rect
            if (inner.X > 0) ds.FillRectangle(new Rect(0, 0, inner.X, h), MatteColor);
            if (inner.Right < w) ds.FillRectangle(new Rect(inner.Right, 0, w - inner.Right, h), MatteColor);
            if (inner.Y > 0) ds.FillRectangle(new Rect(inner.X, 0, inner.Width, inner.Y), MatteColor);
            if (inner.Bottom < h) ds.FillRectangle(new Rect(inner.X, inner.Bottom, inner.Width, h - inner.Bottom), MatteColor);
        }

        private static void DrawZoneLabel(CanvasDrawingSession ds, Rect rect, string label)
        {
            using (var format = new CanvasTextFormat { FontSize = 14, WordWrapping = CanvasWordWrapping.NoWrap })
            {
                ds.DrawText(label, (float)rect.X + 6, (float)(rect.Y + rect.Height / 2.0 - 8), Colors.White, format);
            }
        }
        #endregion

        #region Public API & Helpers

        /// <summary>
        /// Values outside these cases fall back to the same zones as the platform that Reset
        /// selects.
        /// </summary>
        private static SocialMediaZone[] GetZonesForPlatform(SocialMediaPlatform platform)
        {
            switch (platform)
            {
                case SocialMediaPlatform.TikTok: return ZonesTikTok;
                case SocialMediaPlatform.InstagramReels: return ZonesInstagramReels;
                case SocialMediaPlatform.YouTubeShorts: return ZonesYouTubeShorts;
                case SocialMediaPlatform.Universal: return ZonesUniversal;
                default: return ZonesTikTok;
            }
        }

        /// <summary>
        /// A value outside these cases yields an empty caption.
        /// </summary>
        private static string GetPlatformLabel(SocialMediaPlatform platform)
        {
            switch (platform)
            {
                case SocialMediaPlatform.TikTok: return "TikTok";
                case SocialMediaPlatform.InstagramReels: return "Instagram Reels";
                case SocialMediaPlatform.YouTubeShorts: return "YouTube Shorts";
                case SocialMediaPlatform.Universal: return "Universal Safe Zone";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Uses the control's laid-out size, so the guide follows layout changes.
        /// </summary>
        private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            DrawSocialMediaLogic(args.DrawingSession, sender.ActualWidth, sender.ActualHeight);
        }

        /// <summary>
        /// Invalidate only schedules a Draw event; the actual drawing happens later in OnDraw.
        /// </summary>
        private void UpdateUI()
        {
            _win2DCanvas?.Invalidate();
            OnPropertyChanged();
        }

        /// <summary>
        /// Draws the same picture offscreen at the requested pixel size on the shared device at 96
        /// DPI, so one drawing unit equals one pixel. Returns null for a non-positive size. The
        /// drawing session is disposed before the copy so the drawing is complete when it is read
        /// back.
        /// </summary>
        public async Task<SoftwareBitmapSource> RenderToBitmap(int width, int height)
        {
            if (width <= 0 || height <= 0) return null;

            var device = CanvasDevice.GetSharedDevice();
            using var renderTarget = new CanvasRenderTarget(device, width, height, 96);

            using (var ds = renderTarget.CreateDrawingSession())
            {
                DrawSocialMediaLogic(ds, width, height);
            }

            var softwareBitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(renderTarget);

            // SoftwareBitmapSource accepts only BGRA8 with premultiplied or ignored alpha, so any
            // other bitmap is converted first.
            if (softwareBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
                softwareBitmap.BitmapAlphaMode == BitmapAlphaMode.Straight)
            {
                softwareBitmap = SoftwareBitmap.Convert(softwareBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            }

            var source = new SoftwareBitmapSource();
            await source.SetBitmapAsync(softwareBitmap);
            return source;
        }

        /// <summary>
        /// Each setter redraws immediately, even when the value is unchanged.
        /// </summary>
        public SocialMediaPlatform Platform { get => _platform; set { _platform = value; UpdateUI(); } }
        public Windows.UI.Color Color { get => _gridColor; set { _gridColor = value; UpdateUI(); } }
        public bool IsLabelEnabled { get => _isLabelEnabled; set { _isLabelEnabled = value; UpdateUI(); } }
        public bool IsMattingEnabled { get => _isMattingEnabled; set { _isMattingEnabled = value; UpdateUI(); } }

        /// <summary>
        /// Assigns the fields directly and redraws once, instead of four times through the setters.
        /// </summary>
        public void Reset()
        {
            _platform = SocialMediaPlatform.TikTok;
            _gridColor = Colors.Red;
            _isLabelEnabled = true;
            _isMattingEnabled = true;
            UpdateUI();
        }

        #endregion

        #region Serialization & Layer Mgmt

        /// <summary>
        /// Each key is optional, and a missing key keeps the current value. The platform integer is
        /// cast back without a range check, so an unknown number reaches the fallbacks in
        /// GetZonesForPlatform and GetPlatformLabel.
        /// </summary>
        public async override Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);
            if (dict.TryGetValue("color", out var c) && c is Dictionary<string, object> d) _gridColor = CAColor.GetColorFromDictonary(d);
            if (dict.TryGetValue("platform", out var p)) _platform = (SocialMediaPlatform)Convert.ToInt32(p);
            if (dict.TryGetValue("isLabel", out var l)) _isLabelEnabled = Convert.ToBoolean(l);
            if (dict.TryGetValue("isMatting", out var m)) _isMattingEnabled = Convert.ToBoolean(m);
            UpdateUI();
        }

        /// <summary>
        /// The platform is written as its integer value, which Load reads back through
        /// Convert.ToInt32.
        /// </summary>
        public async override Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            var data = await base.Encode(false);
            data["color"] = CAColor.GetDictionaryForColor(_gridColor);
            data["platform"] = (int)_platform;
            data["isLabel"] = _isLabelEnabled;
            data["isMatting"] = _isMattingEnabled;
            return data;
        }

        public async override Task<ImageSource> RenderThumbnail(int width, int height) => await RenderToBitmap(width, height);
        public override CAPainterLayerType GetPainterLayerType() => CAPainterLayerType.GuideSocialMedia;
        /// <summary>
        /// The whole layer is transformed, not just the canvas inside it.
        /// </summary>
        public override FrameworkElement GetElementToTransform() => this;
        public override string GetDefaultLayerName() => "Social Media";
        public override CAIconProvider.CAIcon GetLayerIcon() => CAIconProvider.CAIcon.SocialMedia;
        public override bool HandleTapped() => true;
        public override bool CanCopy() => false;

        #endregion
    }
}
