/*
 * Describes text effects and offers a picker for them. CATextEffect wraps a CATextEffectType and
 * derives drawing parameters from it through switch expressions: which line decorations are on,
 * stroke width, effect color, shadow offset, blur amount and a constant outline width.
 * CAPainterTextEffectSelectionView lists effects as integer identifiers, renders a preview
 * thumbnail for each, and hands the chosen integer to its action. FromInt can turn such an integer
 * back into a typed effect.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using Windows.UI;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Numerics;
using calvirix.stopmotionstudio.util;
using Colors = Microsoft.UI.Colors;

namespace StopMotionStudio.Painter;

public class CATextEffect
{
    /// <summary>
    /// Any integer not defined in CATextEffectType falls back to None instead of producing an
    /// out-of-range enum value.
    /// </summary>
    public static CATextEffect FromInt(int value)
    {
        return new CATextEffect { Type = System.Enum.IsDefined(typeof(CATextEffectType), value) ? (CATextEffectType)value : CATextEffectType.None };
    }

    public CATextEffectType Type { get; set; }

    /// <summary>
    /// Thick underline is reported only by UnderlineThick, not by Underline, while the double form
    /// sets both Underline and UnderlineDouble; strikethrough follows the same scheme.
    /// </summary>
    public bool Underline => Type is CATextEffectType.Underline or CATextEffectType.UnderlineDouble;
    public bool UnderlineThick => Type == CATextEffectType.UnderlineThick;
    public bool UnderlineDouble => Type == CATextEffectType.UnderlineDouble;
    public bool Strikethrough => Type is CATextEffectType.Strikethrough or CATextEffectType.StrikethroughDouble;
    public bool StrikethroughThick => Type == CATextEffectType.StrikethroughThick;
    public bool StrikethroughDouble => Type == CATextEffectType.StrikethroughDouble;

    /// <summary>
    /// 3.0 for the two thick variants and 1.5 for every other type, including types that draw no
    /// line.
    /// </summary>
    public float StrokeWidth => Type switch
    {
        CATextEffectType.UnderlineThick or CATextEffectType.StrikethroughThick => 3.0f,
        _ => 1.5f
    };

    /// <summary>
    /// Border, outline, shadow, glow, letterpress and background variants map to their named color;
    /// any other type, None included, yields black.
    /// </summary>
    public Color EffectColor => Type switch
    {
        CATextEffectType.BorderBlack or
        CATextEffectType.OutlineBlack or
        CATextEffectType.ShadowBlack or
        CATextEffectType.GlowBlack or
        CATextEffectType.LetterpressBlack => Colors.Black,

        CATextEffectType.BorderWhite or
        CATextEffectType.OutlineWhite or
        CATextEffectType.ShadowWhite or
        CATextEffectType.GlowWhite or
        CATextEffectType.LetterpressWhite => Colors.White,

        CATextEffectType.BorderYellow or
        CATextEffectType.OutlineYellow or
        CATextEffectType.ShadowYellow or
        CATextEffectType.GlowYellow => Colors.Yellow,

        CATextEffectType.BorderBlue or
        CATextEffectType.OutlineBlue or
        CATextEffectType.ShadowBlue or
        CATextEffectType.GlowBlue => Colors.Blue,

        CATextEffectType.BorderRed or
        CATextEffectType.OutlineRed or
        CATextEffectType.ShadowRed or
        CATextEffectType.GlowRed => Colors.Red,

        CATextEffectType.BackgroundBlack => Colors.Black,
        CATextEffectType.BackgroundWhite => Colors.White,
        CATextEffectType.BackgroundYellow => Colors.Yellow,
        CATextEffectType.BackgroundBlue => Colors.Blue,
        CATextEffectType.BackgroundRed => Colors.Red,
        CATextEffectType.BackgroundOrange => Colors.Orange,
        CATextEffectType.BackgroundPurple => Colors.Purple,

        _ => Colors.Black
    };

    /// <summary>
    /// The named soft-shadow arms are matched before the range test; soft center gets no offset,
    /// and types whose integer value is 50 to 52 get (10, 10). Everything else, including types
    /// with no shadow, gets (5, 5).
    /// </summary>
    public Vector2 ShadowOffset => Type switch
    {
        CATextEffectType.SoftShadowSmall => new Vector2(10, 10),
        CATextEffectType.SoftShadowMedium => new Vector2(20, 20),
        CATextEffectType.SoftShadowCenter => new Vector2(0, 0),
        _ when (int)Type is >= 50 and <= 52 => new Vector2(10, 10),
        _ => new Vector2(5, 5)
    };

    /// <summary>
    /// Glows and the medium and center soft shadows blur by 20, the small soft shadow by 10; every
    /// other type has no blur.
    /// </summary>
    public float BlurAmount => Type switch
    {
        CATextEffectType.GlowBlack or
        CATextEffectType.GlowWhite or
        CATextEffectType.GlowYellow or
        CATextEffectType.GlowBlue or
        CATextEffectType.GlowRed => 20.0f,

        CATextEffectType.SoftShadowSmall => 10.0f,
        CATextEffectType.SoftShadowMedium => 20.0f,
        CATextEffectType.SoftShadowCenter => 20.0f,
        _ => 0.0f
    };

    /// <summary>
    /// Same for every type.
    /// </summary>
    public float OutlineWidth => 2;
}

class CAPainterTextEffectSelectionView : CASelectionViewControl, ICAConfigurationCancelable
{
    Action<int> mAction;

    public CAPainterTextEffectSelectionView()
    {
        InitializeComponent();
        Icon = CAIconProvider.CAIcon.TextEffect;
        Title = CALocalize.LocalizedString("Effect");

        var items = new List<CASelectionItem>();
        // Items appear in the order added: 0, 100–105, then 80–83, 10–14, 20–24, 30–37, 40–44,
        // 50–52, 60–66 and finally 200, 45 entries in all; each loop's upper bound is exclusive,
        // so i < 84 stops at 83.
        items.Add(new CASelectionItem(0));
        items.Add(new CASelectionItem(100));
        items.Add(new CASelectionItem(101));
        items.Add(new CASelectionItem(102));
        items.Add(new CASelectionItem(103));
        items.Add(new CASelectionItem(104));
        items.Add(new CASelectionItem(105));

        for (int i = 80; i < 84; i++)
        {
            var item = new CASelectionItem(i);
            items.Add(item);
        }

        for (int i = 10; i < 15; i++)
        {
            var item = new CASelectionItem(i);
            items.Add(item);
        }

        for (int i = 20; i < 25; i++)
        {
            var item = new CASelectionItem(i);
            items.Add(item);
        }

        for (int i = 30; i < 38; i++)
        {
            var item = new CASelectionItem(i);
            items.Add(item);
        }

        for (int i = 40; i < 45; i++)
        {
            var item = new CASelectionItem(i);
            items.Add(item);
        }

        for (int i = 50; i < 53; i++)
        {
            var item = new CASelectionItem(i);
            items.Add(item);
        }

        for (int i = 60; i < 67; i++)
        {
            var item = new CASelectionItem(i);
            items.Add(item);
        }

        items.Add(new CASelectionItem(200));

        SetItems(items);

        DidChangeBlock = (name) =>
        {
            // Identifier is unboxed straight to int, so every item needs an int identifier, and
            // SetAction must come before the first selection.
            int effect = (int)name.Identifier;
            mAction(effect);
        };
    }

    /// <summary>
    /// The image source is assigned only when rendering finishes, after this method has already
    /// returned; every thumbnail shows the same sample text and differs only by effect.
    /// </summary>
    protected async override void RenderImageBlock(Microsoft.UI.Xaml.Controls.Image imageView, CASelectionItem item)
    {
        int effect = (int)item.Identifier;
        var renderer = new CATextThumbnailRenderer();
        var rendered = await renderer.RenderEffectPreview("ABC", "Open Sans", 24, Colors.White, effect, 110, 93);
        imageView.Source = rendered;
    }

    public void SetAction(Action<int> action)
    {
        mAction = action;
    }

    public void SetTextEffect(int alignment)
    {
        // Selects the item whose identifier equals this integer.
        SetSelectedIdentifier(alignment);
    }

    #region ICAConfigurationCancelable

    /// <summary>
    /// Both are empty: effects go to mAction as they are chosen, so there is nothing pending to
    /// cancel or commit.
    /// </summary>
    public void CancelConfiguration()
    {
    }

    public void CommitConfiguration()
    {
    }

    #endregion
}
