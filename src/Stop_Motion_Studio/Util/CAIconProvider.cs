/*
 * Renders icons as WinUI BitmapImages from short code strings. A prefix in the code (text_, win_,
 * mi_, sf_, icon_) selects either a system font, a font file under Assets/fonts addressed by a
 * file URI, or a PNG under Assets/icons. Codes without a known prefix are drawn in the Ionicons
 * font. CAIcon values are turned into codes by indexing TextCode with their integer value, and the
 * convenience overloads then pick sizes and colours and call GetIcon. GetIcon looks up a cache
 * keyed by every rendering input; on a miss it parses the code, draws it with Win2D over a cleared
 * background, encodes the result to PNG in memory and caches the loaded BitmapImage. Loaded PNG
 * sources are kept in a second cache, and ClearCache and Dispose empty both caches.
 */
using calvirix.stopmotionstudio.log;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.UI;
using Windows.Storage.Streams;

namespace Stop_Motion_Studio.Util;

/// <summary>
/// Both caches belong to the instance and are shared by every call on it. ConcurrentDictionary
/// keeps single operations consistent across overlapping async calls, but each lookup and its later
/// add are separate steps.
/// </summary>
public class CAIconProvider : IDisposable
{
    // Cache a BitmapImage keyed by (text, resolution, style) – creating once per resolution.
    private readonly ConcurrentDictionary<CacheKey, BitmapImage> _bitmapCache = new();
    // Cache raw CanvasBitmap for PNG icons (avoids re‑loading from disk)
    private readonly ConcurrentDictionary<string, CanvasBitmap> _pngCache = new();

    // Font and icon folders below the application folder
    private static readonly string FontDir = Path.Combine(
        AppContext.BaseDirectory, "Assets", "fonts");
    /// <summary>
    /// PNG icons are looked up here as "icon_&lt;name&gt;.png": the file name keeps the icon_
    /// prefix that ParseDescriptor strips, because DrawPngIconAsync adds it back.
    /// </summary>
    private static readonly string IconDir = Path.Combine(
        AppContext.BaseDirectory, "Assets", "icons");

    // URIs for the three font sources used
    private static string IoniconsFontSource =>
        ToFileUri(Path.Combine(FontDir, "ionicons.ttf"), "Ionicons");
    /// <summary>
    /// Like the other two font sources, this property is recomputed on every access through
    /// ToFileUri rather than stored.
    /// </summary>
    private static string MaterialIconsFontSource =>
        ToFileUri(Path.Combine(FontDir, "MaterialIcons-Regular.ttf"), "Material Icons");
    /// <summary>
    /// Codes drawn with this font are scaled to 0.75 of the requested font size in ParseDescriptor.
    /// </summary>
    private static string SFProFontSource =>
        ToFileUri(Path.Combine(FontDir, "SF-Pro-Text-Regular.otf"), "SF Pro Text");

    /// <summary>
    /// Gets (or creates) a BitmapImage for the given text at the requested resolution.
    /// </summary>
    public async Task<BitmapImage?> GetIcon(
        string text,
        int width,
        int height,
        Color color,
        float fontSize,
        Color backgroundColor)
    {
        // This empty check runs before validation, so empty text with a zero size returns null
        // rather than throwing. TextCode entries that hold "" (None, TextStyleRegular) end here
        // and yield null.
        if (string.IsNullOrWhiteSpace(text)) return null;
        // The sizes must be positive because they become the pixel dimensions of the
        // CanvasRenderTarget and the size of the text or PNG.
        if (width <= 0 || height <= 0 || fontSize <= 0)
            throw new ArgumentException("Width, height, and fontSize must be positive.");

        // The key holds the raw code with its prefix and compares the float exactly. For example,
        // 56f and 56.0001f are separate entries, and two enum members that share a code and a size
        // share one cached image.
        var key = new CacheKey(text, width, height, color, fontSize, backgroundColor);
        // A hit returns the same BitmapImage instance to every caller that asks with an equal key.
        if (_bitmapCache.TryGetValue(key, out var cached))
            return cached;

        // Determine the descriptor type and raw text
        var descriptor = ParseDescriptor(text, fontSize);
        // RenderAsync returns null only when encoding or loading the PNG into a BitmapImage fails.
        var bitmap = await RenderAsync(descriptor, width, height, color, backgroundColor);
        // A null result is not cached, so a later call retries. If two calls miss the same key at
        // once, both render; TryAdd keeps the first image, and the second caller still gets its
        // own uncached copy.
        if (bitmap != null)
            _bitmapCache.TryAdd(key, bitmap);
        return bitmap;
    }

    /// <summary>Clears both the BitmapImage cache and the internal PNG cache.</summary>
    public void ClearCache()
    {
        // BitmapImage entries are simply dropped; images already returned to callers remain usable
        // by them.
        _bitmapCache.Clear();
        // Cached CanvasBitmaps hold Win2D device resources, so they are disposed here rather than
        // only removed from the dictionary.
        foreach (var png in _pngCache.Values)
            png.Dispose();
        _pngCache.Clear();
    }

    // -----------------------------------------------------------------
    //  Parsing and rendering
    // -----------------------------------------------------------------
    private static IconDescriptor ParseDescriptor(string text, float fontSize)
    {
        // Prefixes are tested in this order and the first match wins. The range slice removes only
        // the leading prefix: "text_4K" at font size 56 becomes SegoeUI "4K" at 42.
        if (text.StartsWith("text_", StringComparison.Ordinal))
            return new IconDescriptor(IconSourceKind.SegoeUI, text["text_".Length..], fontSize * 0.75f);

        // Segoe Fluent Icons glyphs keep the full requested font size.
        if (text.StartsWith("win_", StringComparison.Ordinal))
            return new IconDescriptor(IconSourceKind.SegueFluent, text["win_".Length..], fontSize);

        // Material Icons glyphs are drawn at the full size, from the bundled font file.
        if (text.StartsWith("mi_", StringComparison.Ordinal))
            return new IconDescriptor(IconSourceKind.MaterialIcons, text["mi_".Length..], fontSize);

        // SF Pro glyphs are scaled like text_. At size 80, an sf_ glyph is drawn at 60.
        if (text.StartsWith("sf_", StringComparison.Ordinal))
            return new IconDescriptor(IconSourceKind.SFPro, text["sf_".Length..], fontSize * 0.75f);

        // For PNG icons, FontSize is kept only to size the drawn image (0.9 of it in
        // DrawPngIconAsync), not to pick a font.
        if (text.StartsWith("icon_", StringComparison.Ordinal))
            return new IconDescriptor(IconSourceKind.PngFile, text["icon_".Length..], fontSize);

        // This is the fallback for any text without a recognised prefix, including the "?" that
        // GetIconTextCode returns for unknown values. The whole text is then drawn as Ionicons.
        return new IconDescriptor(IconSourceKind.Ionicons, text, fontSize);
    }

    private async Task<BitmapImage?> RenderAsync(
        IconDescriptor descriptor,
        int width,
        int height,
        Color color,
        Color backgroundColor)
    {
        // At 96 DPI one device-independent unit equals one pixel, so width and height are the
        // pixel size of the resulting image. Using the shared device means this target and every
        // cached PNG bitmap come from the same device, and the target is disposed when the method
        // returns.
        using var renderTarget = new CanvasRenderTarget(
            CanvasDevice.GetSharedDevice(),
            width,
            height,
            96);

        // The drawing session is closed at the end of this block, before EncodeToByteArrayAsync
        // runs, because Win2D does not let a render target be saved while a drawing session on it
        // is still open.
        using (var ds = renderTarget.CreateDrawingSession())
        {
            // Every pixel is first filled with the background. The convenience overloads pass
            // Transparent, so an icon that draws nothing still encodes to a valid, fully
            // background-coloured image.
            ds.Clear(backgroundColor);

            // The switch has one explicit case: PngFile goes to the image path, and every
            // font-based kind falls to default, where DrawGlyphIcon maps the kind to a font
            // family.
            switch (descriptor.Kind)
            {
                case IconSourceKind.PngFile:
                    // The drawing session stays open across this await, so the PNG is loaded and
                    // drawn before the block ends.
                    await DrawPngIconAsync(ds, renderTarget, descriptor, width, height);
                    break;

                default:
                    DrawGlyphIcon(ds, descriptor, width, height, color);
                    break;
            }
        }

        // Encode to PNG and create a WinUI 3 BitmapImage
        return await EncodeToByteArrayAsync(renderTarget);
    }

    private async Task DrawPngIconAsync(
        CanvasDrawingSession ds,
        CanvasRenderTarget renderTarget,
        IconDescriptor descriptor,
        int width,
        int height)
    {
        // The icon_ prefix is re-added, so code "icon_import" reads Assets/icons/icon_import.png.
        // The same string is also the key in _pngCache.
        var iconKey = "icon_" + descriptor.Content;
        var iconPath = Path.Combine(IconDir, iconKey + ".png");

        // A missing file is logged and nothing is drawn. The caller still encodes the
        // background-only image, and GetIcon caches it like any other result.
        if (!File.Exists(iconPath))
        {
            DLog.Error("Icon file missing:", iconPath);
            return;
        }

        try
        {
            // The render target is passed as the resource creator, so the bitmap is created on the
            // shared device. Later renders reuse the cached bitmap instead of reading the file
            // again.
            var png = await GetOrLoadPngAsync(renderTarget, iconKey, iconPath);
            // The side of the square comes from the font size, not from width or height. With font
            // size 56 in an 80x80 target, the side is 50.4 and the top-left corner is at (14.8,
            // 14.8). A side larger than the target gives negative offsets, and the edges fall
            // outside the image.
            float pngSize = descriptor.FontSize * 0.9f;
            var dest = new Windows.Foundation.Rect(
                (width - pngSize) / 2,
                (height - pngSize) / 2,
                pngSize,
                pngSize);
            // DrawImage scales the bitmap to fill the destination square whatever its own pixel
            // size, so a non-square PNG is stretched to square.
            ds.DrawImage(png, dest);
        }
        catch (System.Exception ex)
        {
            // Load or draw failures are logged only. The icon stays background-only and rendering
            // continues to encoding.
            DLog.Error($"Error drawing PNG icon '{iconKey}': {ex.Message}");
        }
    }

    private void DrawGlyphIcon(
        CanvasDrawingSession ds,
        IconDescriptor descriptor,
        int width,
        int height,
        Color color)
    {
        // PngFile has no arm here because RenderAsync never sends it to this method. The throwing
        // arm covers any enum member added without a font.
        var fontFamily = descriptor.Kind switch
        {
            IconSourceKind.SegoeUI      => "Segoe UI",
            IconSourceKind.SegueFluent  => "Segoe Fluent Icons",
            IconSourceKind.MaterialIcons => MaterialIconsFontSource,
            IconSourceKind.SFPro        => SFProFontSource,
            IconSourceKind.Ionicons     => IoniconsFontSource,
            _ => throw new InvalidOperationException($"Unexpected kind: {descriptor.Kind}")
        };

        // Centring in both directions with no wrapping keeps multi-letter codes such as "RAW" or
        // "4K+" on one line, centred in the bounds below. The format is disposed when the method
        // returns.
        using var format = new CanvasTextFormat
        {
            FontFamily = fontFamily,
            FontSize = descriptor.FontSize,
            HorizontalAlignment = CanvasHorizontalAlignment.Center,
            VerticalAlignment = CanvasVerticalAlignment.Center,
            WordWrapping = CanvasWordWrapping.NoWrap
        };

        // The text is centred inside a rectangle inset 5 pixels on each side: an 80x80 target
        // gives the rectangle (5, 5, 70, 70), and a 90x90 target gives (5, 5, 80, 80).
        int margin = 5;
        var bounds = new Windows.Foundation.Rect(
            margin,
            margin,
            width - 2 * margin,
            height - 2 * margin);

        // Content is the code with its prefix already removed by ParseDescriptor.
        ds.DrawText(descriptor.Content, bounds, color, format);
    }

    private async Task<CanvasBitmap?> GetOrLoadPngAsync(
        ICanvasResourceCreator resourceCreator,
        string key,
        string path)
    {
        // The fast path returns the cached bitmap without touching the disk.
        if (_pngCache.TryGetValue(key, out var existing))
            return existing;

        // The file stream stays open until the method returns, which is after LoadAsync has
        // finished reading it.
        using var stream = File.OpenRead(path);
        var bitmap = await CanvasBitmap.LoadAsync(resourceCreator, stream.AsRandomAccessStream());
        // TryAdd fails only when an overlapping call stored the same key first. This copy is then
        // disposed and the stored one returned, so each key keeps a single bitmap.
        if (!_pngCache.TryAdd(key, bitmap))
        {
            bitmap.Dispose();
            return _pngCache[key];
        }
        return bitmap;
    }

    private static async Task<BitmapImage?> EncodeToByteArrayAsync(CanvasRenderTarget renderTarget)
    {
        try
        {
            // The in-memory stream holds the encoded PNG. SetSourceAsync reads it before the
            // stream is disposed on return.
            using var ms = new InMemoryRandomAccessStream();
            // The whole render target is encoded as PNG, so transparency from a Transparent
            // background is kept in the image.
            await renderTarget.SaveAsync(ms, CanvasBitmapFileFormat.Png);
            var image = new BitmapImage();
            await image.SetSourceAsync(ms);
            return image;
        }
        catch (System.Exception ex)
        {
            // Any failure in encoding or in loading the BitmapImage becomes a logged null. GetIcon
            // does not cache a null, so the next call tries again.
            DLog.Error("Failed to encode icon to BitmapImage: " + ex.Message);
            return null;
        }
    }

    private static string ToFileUri(string path, string fontName) =>
        "file:///" + path.Replace('\\', '/') + "#" + fontName;

    // -----------------------------------------------------------------
    //  Inner types
    // -----------------------------------------------------------------
    private enum IconSourceKind
    {
        /// <summary>
        /// ParseDescriptor returns Ionicons for any code without one of the five known prefixes.
        /// </summary>
        Ionicons,
        SegoeUI,
        SegueFluent,
        MaterialIcons,
        SFPro,
        PngFile
    }

    /// <summary>
    /// Content is the text after the prefix, and FontSize is the size after the 0.75 scaling
    /// applied to text_ and sf_ codes.
    /// </summary>
    private readonly record struct IconDescriptor(IconSourceKind Kind, string Content, float FontSize);
    /// <summary>
    /// A record struct compares all six fields by value, which makes it usable as the dictionary
    /// key; a change in any one field leads to a separate render.
    /// </summary>
    private readonly record struct CacheKey(string RawText, int Width, int Height, Color ForeColor, float FontSize, Color BackgroundColor);

    public void Dispose()
    {
        // Dispose only empties the caches. A later GetIcon call still renders and refills them.
        ClearCache();
    }

    // Returns the CA symbol mirroring the icon enum.
    public async Task<Microsoft.UI.Xaml.Media.Imaging.BitmapImage> GetSymbolIcon(CAIcon icon)
    {
        // Unknown enum values map to "?", which is drawn as Ionicons text.
        var code = GetIconTextCode(icon);
        // This is an 80x80 image with font size 80: an sf_ or text_ code is drawn at 60, and a PNG
        // icon at side 72 with its corner at (4, 4).
        var ret = await GetIcon(code, 80, 80, Microsoft.UI.Colors.White, 80, Microsoft.UI.Colors.Transparent);
        return ret;
    }

    public async Task<Microsoft.UI.Xaml.Media.Imaging.BitmapImage> GetIconForConfigurationBar(CAIcon icon)
    {
        var code = GetIconTextCode(icon);
        // The same 80x80 image with font size 56: text_ and sf_ codes are drawn at 42, and a PNG
        // icon at side 50.4.
        return await GetIcon(code, 80, 80, Microsoft.UI.Colors.White, 56, Microsoft.UI.Colors.Transparent);
    }

    public async Task<Microsoft.UI.Xaml.Media.Imaging.BitmapImage> GetIconForSidebarMenu(CAIcon icon, Windows.UI.Color color)
    {
        var code = GetIconTextCode(icon);
        // Here the given colour becomes the background, and the foreground is always white. Glyphs
        // are centred in the inner 80x80 rectangle left by the 5-pixel margin.
        return await GetIcon(code, 90, 90, Microsoft.UI.Colors.White, 56, color);
    }

    public async Task<Microsoft.UI.Xaml.Media.Imaging.BitmapImage> GetIcon(CAIcon icon, Windows.UI.Color color, calvirix.stopmotionstudio.util.CASize size, Windows.UI.Color backgroundColor)
    {
        var code = GetIconTextCode(icon); ;
        // The width and height are truncated to int, while the font size is 80% of the unrounded
        // height. For a 64x64 size, the font is 51.2, and a PNG icon is drawn at side 46.08.
        Microsoft.UI.Xaml.Media.Imaging.BitmapImage ret = await GetIcon(code, (int)size.Width, (int)size.Height, color, (float)(size.Height * 0.80f), backgroundColor);
        return ret;
    }

    /// <summary>
    /// Gets the image for text with a specific resolution.
    /// </summary>
    /// <param name="text">The icon code (glyph or file name). Prefixes: text_, win_, mi_, sf_, icon_ or raw Ionicons code.</param>
    /// <param name="width">Desired image width in pixels.</param>
    /// <param name="height">Desired image height in pixels.</param>
    /// <param name="color">Foreground colour of the rendered text.</param>
    /// <param name="fontSize">Font size in pixels for the text‑based icons.</param>
    /// <param name="backgroundColor">Background colour of the generated image.</param>
    /// <returns>A <see cref="Task{BitmapImage}"/> containing the generated image, or null if the text is empty.</returns>
    public async Task<BitmapImage?> XXGetIcon(
        string text,
        int width,
        int height,
        Color color,
        float fontSize,
        Color backgroundColor)
    {
        // This method does the same empty check as GetIcon but has no size check and no cache, so
        // each call loads and renders again.
        if (string.IsNullOrWhiteSpace(text))
            return null;

        using var renderTarget = new CanvasRenderTarget(
            CanvasDevice.GetSharedDevice(),
            width,
            height,
            96
        );

        using (var ds = renderTarget.CreateDrawingSession())
        {
            ds.Clear(backgroundColor);

            // Every branch of the chain below assigns the family, and else-if makes only the first
            // matching prefix apply.
            string fontFamily = "Segoe UI";

            if (text.StartsWith("text_"))
            {
                text = text.Replace("text_", "");
                fontFamily = "Segoe UI";
                // This is the same 0.75 scaling that ParseDescriptor applies to text_ codes.
                fontSize *= 0.75f;
            }
            else if (text.StartsWith("win_"))
            {
                fontFamily = "Segoe Fluent Icons";
                text = text.Replace("win_", "");
            }
            else if (text.StartsWith("mi_"))
            {
                var fontPath = Path.Combine(FontDir, "MaterialIcons-Regular.ttf");
                // This builds inline the same URI that MaterialIconsFontSource returns.
                fontFamily = "file:///" + fontPath.Replace('\\', '/') + "#Material Icons";
                text = text.Replace("mi_", "");
            }
            else if (text.StartsWith("sf_"))
            {
                var fontPath = Path.Combine(FontDir, "SF-Pro-Text-Regular.otf");
                fontFamily = "file:///" + fontPath.Replace('\\', '/') + "#SF Pro Text";
                text = text.Replace("sf_", "");
                // As in ParseDescriptor, sf_ codes are also scaled to 0.75 here.
                fontSize *= 0.75f;
            }
            else
            {
                var fontPath = Path.Combine(FontDir, "ionicons.ttf");
                // Codes starting with icon_ reach this fallback too, because that prefix is not in
                // the chain. The Ionicons family set here then goes unused, since the PNG branch
                // below takes over.
                fontFamily = "file:///" + fontPath.Replace('\\', '/') + "#Ionicons";
            }

            // Check if it's a file-based icon (e.g., "icon_file_name")
            if (text.StartsWith("icon_"))
            {
                // The text still carries its icon_ prefix, so the file name matches the one built
                // in DrawPngIconAsync.
                var iconPath = Path.Combine(IconDir, text + ".png");
                if (!File.Exists(iconPath))
                {
                    // When the file is missing, nothing is drawn, and the background-only image is
                    // still encoded and returned.
                    DLog.Error("Icon file missing at path:", iconPath);
                }
                else
                {
                    try
                    {
                        using var stream = File.OpenRead(iconPath);
                        // The bitmap is loaded from disk on every call and disposed at the end of
                        // the try block, after DrawImage.
                        using var pngImage = await CanvasBitmap.LoadAsync(
                            renderTarget,
                            stream.AsRandomAccessStream()
                        );

                        // The sizing and centring are the same as in DrawPngIconAsync: the side is
                        // 0.9 of the font size, centred in the target.
                        float pngSize = fontSize * 0.9f;

                        var dest = new Windows.Foundation.Rect(
                            (width - pngSize) / 2,
                            (height - pngSize) / 2,
                            pngSize,
                            pngSize
                        );

                        ds.DrawImage(pngImage, dest);
                    }
                    catch (System.Exception ex)
                    {
                        DLog.Error($"Error loading icon {text}: {ex.Message}");
                    }
                }
            }
            else
            {
                // Render with CanvasTextFormat
                var format = new CanvasTextFormat()
                {
                    FontFamily = fontFamily,
                    FontSize = fontSize,
                    HorizontalAlignment = CanvasHorizontalAlignment.Center,
                    VerticalAlignment = CanvasVerticalAlignment.Center,
                    WordWrapping = CanvasWordWrapping.NoWrap
                };

                int margin = 5;
                // This is the same 5-pixel inset and centring as in DrawGlyphIcon.
                ds.DrawText(
                    text,
                    new Windows.Foundation.Rect(margin, margin,
                                                width - 2 * margin,
                                                height - 2 * margin),
                    color,
                    format
                );
            }
        }

        // Save to a PNG stream, then load into BitmapImage
        using var ms = new InMemoryRandomAccessStream();
        // Unlike EncodeToByteArrayAsync, failures in encoding or loading here are not caught and
        // reach the caller.
        await renderTarget.SaveAsync(ms, CanvasBitmapFileFormat.Png);
        var image = new BitmapImage();
        await image.SetSourceAsync(ms);
        return image;
    }

    /// <summary>
    /// TextCode is indexed by the enum's integer value, so its entries must follow the CAIcon
    /// declaration order. Help (0) maps to the first entry.
    /// </summary>
    public static string GetIconTextCode(CAIcon code)
    {
        // Values at or past the list's length return "?", which carries no prefix and is drawn as
        // an Ionicons character.
        if ((int)code >= TextCode.Count)
            return "?";
        else
            return TextCode[(int)code];
    }

    /// <summary>
    /// Members take implicit values counting up from 0, and those values are the TextCode indexes.
    /// Inserting or moving a member without the same change in TextCode shifts every later icon.
    /// Members that share a code, such as ModeM and CaptureMode with "text_M", share cached images
    /// at equal sizes and colours.
    /// </summary>
    public enum CAIcon
    {
        /// <summary>
        /// Help has value 0 and uses TextCode's first entry.
        /// </summary>
        Help,
        HelpOutline,
        Import,
        ImportOutline,
        Share,
        Youtube,
        YoutubeOutline,
        Trash,
        TrashOutline,
        Edit,
        EditOutline,
        More,
        MoreOutline,
        Duplicate,
        Lock,
        Unlock,
        Movie,
        Image,
        Images,
        Book,
        Project,
        Mail,
        Star,
        Love,
        MostViewed,
        MostRecent,
        CloudUpload,
        MostViewedOutline,
        MostRecentOutline,
        CloudUploadOutline,
        BackArrow,
        Microphone,
        MicrophoneOutline,
        Add,
        Preferences,
        PreferencesOutline,
        Camera,
        CameraOutline,
        Play,
        Undo,
        Redo,
        Theme,
        ChatBox,
        Audio,
        FrameSelected,
        Cut,
        Copy,
        Paste,
        Reverse,
        Pause,
        Magic,
        Crop,
        Brush,
        Merge,
        Text,
        Backward,
        Forward,
        Filter,
        Speed,
        Quality4K,
        Fade,
        AspectRatio,
        Foreground,
        Timer,
        Grid,
        GridOff,
        Square,
        Exposure,
        Zoom,
        WhiteBalance,
        Focus,
        ISO,
        ShutterSpeed,
        ChromaKeying,
        Color,
        Background,
        CameraMode,
        CaptureSource,
        PlusCircled,
        TriangleDown,
        Video,
        Backspace,
        CloudDownload,
        Circle,
        CircleOutline,
        Font,
        FontSize,
        Volume,
        TOC,
        Wifi,
        Me,
        SelectLayers,
        Move,
        Layer,
        Fullscreen,
        Eraser,
        Rotate,
        Reset,
        Settings,
        TextAlignmentCenter,
        TextAlignmentLeft,
        TextAlignmentRight,
        TextAlignmentVerticalNone,
        TextAlignmentVerticalCenter,
        TextAlignmentVerticalTop,
        TextAlignmentVerticalBottom,
        Contrast,
        TextStyleRegular,
        TextStyleBold,
        TextStyleItalic,
        TextStyleSmallCaps,
        Drawing,
        Opacity,
        BrushSize,
        Cancel,
        Done,
        BrushOpacity,
        Mirror,
        MirrorHorizontal,
        MirrorVertical,
        Ipad,
        IPhone,
        ShoppingCart,
        Previous,
        Next,
        Search,
        ARCamera,
        Reveal,
        Conceal,
        Face,
        Visible,
        Hidden,
        EyeDropper,
        CleanSlate,
        Order,
        OrderAscending,
        OrderDescending,
        /// <summary>
        /// Empty maps to "text_ ", which is not whitespace-only, so it passes GetIcon's check. It
        /// draws a single space in Segoe UI, which yields a background-only image.
        /// </summary>
        Empty,
        BroserStyleTiles,
        BroserStyleStripes,
        Aperture,
        LinkedCamera,
        TextClear,
        CheckMark,
        CheckMarkSelected,
        TextSize,
        Rotate3D,
        Path,
        AnimationTiming,
        CaptureSettings,
        Unchecked,
        SelectAll,
        DeselectAll,
        SelectReverse,
        SelectBetween,
        CameraSwitch,
        Error,
        MousePointer,
        TVSafe,
        Rotate180,
        Hand,
        AddProject,
        CloudOutline,
        Cloud,
        CloudDownloadOutline,
        QuestionMark,
        OnionSkinEchoFrames1,
        OnionSkinEchoFrames3,
        OnionSkinEchoFrames5,
        PlayAsLoop,
        PlayShort,
        PlayWithLive,
        PlayToBlack,
        InsertStart,
        InsertEnd,
        Mute,
        ToggleLive,
        Songs,
        PlayLists,
        Artists,
        Albums,
        Folder,
        TriangleUp,
        Checked,
        Info,
        QualitySD,
        QualityHD,
        QualityHQ,
        QualityRAW,
        Home,
        Tips,
        Close,
        ShapeChatbox,
        ShapeArrow,
        ShapeStar,
        ShapeForm,
        Vibrance,
        Gradient,
        Mouth,
        Eyes,
        Sticker,
        AspectHDTV,
        AspectCinema,
        AspectPortrait,
        AspectSquare,
        AspectTV,
        AspectWidescreen,
        FadeNone,
        FadeIn,
        FadeOut,
        FadeInOut,
        WBAuto,
        WBLocked,
        WB3000,
        WB4000,
        WB5000,
        WB6000,
        WB7000,
        WB8000,
        GuideLevel,
        RemoteShutter,
        Update,
        VideoCodec,
        Apperance,
        ModeAuto,
        ModeAL,
        ModeP,
        ModeM,
        Purchase,
        Privacy,
        PhotosApp,
        MaskCinema,
        MaskSquare,
        MaskPortrait,
        MaskTV,
        MaskWidescreen,
        Split,
        CaptureMode,
        Clock,
        InfoOutline,
        PreviewAuto,
        PreviewLow,
        PreviewHigh,
        Quality4KPlus,
        File,
        Wait,
        FullscreenExit,
        FullscreenBackward,
        FullscreenForward,
        Library,
        Language,
        Windows_Share,
        ChrevronLeft,
        ChrevronRight,
        SideBarRight,
        SDCard,
        ControlPoints,
        EyeGlasses,
        Beard,
        NoCamera,
        AlignmentHorizontalRight,
        AlignmentHorizontalLeft,
        TextEffect,
        AlignmentHorizontalCenter,
        Arrows,
        Symbols,
        Forms,
        Rotate90Clockwise,
        Rotate90Counterclockwise,
        AspectMask,
        Watermark,
        GotoPlayhead,
        /// <summary>
        /// None maps to an empty string, so GetIcon returns null for it.
        /// </summary>
        None,
        GarbageMatte,
        ColorFill,
        Eyedropper,
        SelectArea,
        KeepGarbageMatte,
        SocialMedia,
        /// <summary>
        /// CameraModeAuto is the last member. TextCode holds one more empty-string entry after its
        /// code, at an index no member has.
        /// </summary>
        CameraModeAuto
    }

    // Texts for the icons
    public static readonly List<String> TextCode = new List<String>()
        {
            /*CAIcon.Help*/ "\uF446",
            /*CAIcon.HelpOutline*/ "sf_" + "\uDBC0\uDC5C",
            /* CAIcon.Import*/ "\uF420",
            /* CAIcon.ImportOutline*/ "icon_" + "import",
            /* CAIcon.Share*/ "sf_" + "\uDBC0\uDE02",
            /* CAIcon.Youtube*/ "\uF24D",
            /* CAIcon.YoutubeOutline*/ "sf_" + "\uDBC0\uDE99",
            /*CAIcon.Trash*/ "\uF4C5",
            /*CAIcon.TrashOutline,*/ "sf_" + "\uDBC0\uDE11",
            /*CAIcon.Edit*/ "sf_" + "\uDBC0\uDE0A",
            /*CAIcon.EditOutline*/ "sf_" + "\uDBC0\uDE0E",
            /*CAIcon.More*/ "\uF46A",
            /*CAIcon.MoreOutline*/ "\uF469",
            /*CAIcon.Duplicate*/ "sf_" + "\uDBC1\uDC07",
            /*CAIcon.Lock*/ "\uF4C8",
            /*CAIcon.Unlock*/ "\uF458",
            /*CAIcon.Movie*/ "sf_" + "\uDBC0\uDFB6",
            /*CAIcon.Image*/ "sf_" + "\uDBC0\uDFC5",
            /*CAIcon.Images*/ "sf_" + "\uDBC0\uDFEB",
            /*CAIcon.Book*/ "mi_" + "\uE0E0",
            /*CAIcon.Project*/ "icon_" + "project",
            /*CAIcon.Mail*/ "\uF423",
            /*CAIcon.Star*/ "\uF4B3",
            /*CAIcon.Love*/ "\uF387",
            /*CAIcon.MostViewed*/ "\uF454",
            /*CAIcon.MostRecent*/ "\uF403",
            /*CAIcon.CloudUpload*/ "\uF40B",
            /*CAIcon.MostViewedOutline*/ "\uF453",
            /*CAIcon.MostRecentOutline*/ "\uF402",
            /*CAIcon.CloudUploadOutline*/ "\uF40A",
            /*CAIcon.BackArrow*/ "\uF3D2",
            /*CAIcon.Microphone*/ "\uF461",
            /*CAIcon.MicrophoneOutline*/ "\uF460",
            /*CAIcon.Add*/ "\uF2C7",
            /*CAIcon.Preferences*/ "\uF4A6",
            /*CAIcon.PreferencesOutline*/ "sf_" + "\uDBC0\uDF5F",
            /*CAIcon.Camera*/ "mi_" + "\uE3B0",
            /*CAIcon.CameraOutline*/ "sf_" + "\uDBC0\uDF1E",
            /*CAIcon.Play*/ "sf_" + "\uDBC0\uDE84",
            /*CAIcon.Undo*/ "sf_" + "\uDBC3\uDC4D",
            /*CAIcon.Redo*/ "sf_" + "\uDBC3\uDC53",
            /*CAIcon.Theme*/ "\uF135",
            /*CAIcon.ChatBox*/ "\uF11A",
            /*CAIcon.Audio*/ "\uF46C",
            /*CAIcon.FrameSelected*/ "mi_" + "\uE8EC",
            /*CAIcon.Cut*/ "mi_" + "\uE14E",
            /*CAIcon.Copy*/ "mi_" + "\uE14D",
            /*CAIcon.Paste*/ "mi_" + "\uE14F",
            /*CAIcon.Reverse*/ "\uF265",
            /*CAIcon.Pause*/ "sf_" + "\uDBC0\uDE86",
            /*CAIcon.Magic*/ "\uF416",
            /*CAIcon.Crop*/ "\uF41D",
            /*CAIcon.Brush*/ "\uF4D5",
            /*CAIcon.Merge*/ "mi_" + "\uE0B3",
            /*CAIcon.Text*/ "mi_" + "\uE264",
            /*CAIcon.Backward*/ "mi_" + "\uE045",
            /*CAIcon.Forward*/ "mi_" + "\uE044",
            /*CAIcon.Filter*/ "\uF414",
            /*CAIcon.Speed*/ "\uF2B3",
            /*CAIcon.Quality4K*/ "text_4K",
            /*CAIcon.Fade*/ "\uF10D",
            /*CAIcon.AspectRatio*/ "mi_" + "\uE85B",
            /*CAIcon.Foreground*/ "mi_" + "\uE883",
            /*CAIcon.Timer*/ "sf_" + "\uDBC1\uDC31",
            /*CAIcon.Grid*/ "mi_" + "\uE3EB",
            /*CAIcon.GridOff*/ "mi_" + "\uE3EC",
            /*CAIcon.Square*/ "\uF372",
            /*CAIcon.Exposure*/ "mi_" + "\uE430",
            /*CAIcon.Zoom*/ "mi_" + "\uE402",
            /*CAIcon.WhiteBalance*/ "mi_" + "\uE42C",
            /*CAIcon.Focus*/ "mi_" + "\uE3DC",
            /*CAIcon.ISO*/ "mi_" + "\uE3F6",
            /*CAIcon.ShutterSpeed*/ "mi_" + "\uE3AF",
            /*CAIcon.ChromaKeying*/ "mi_" + "\uE43B",
            /*CAIcon.Color*/ "\uF37B",
            /*CAIcon.Background*/ "mi_" + "\uE882",
            /*CAIcon.CameraMode*/ "text_M",
            /*CAIcon.CaptureSource*/ "mi_" + "\uE3B0",
            /*CAIcon.PlusCircled*/ "\uF216",
            /*CAIcon.TriangleDown*/ "\uF3D0",
            /*CAIcon.Video*/ "mi_" + "\uE04B",
            /*CAIcon.Backspace*/ "\uF3BE",
            /*CAIcon.CloudDownload*/ "\uF408",
            /*CAIcon.Circle*/ "\uF21B",
            /*CAIcon.CircleOutline*/ "\uF401",
            /*CAIcon.Font*/ "mi_" + "\uE264",
            /*CAIcon.FontSize*/ "mi_" + "\uE262",
            /*CAIcon.Volume*/ "\uF259",
            /*CAIcon.TOC*/ "\uF212",
            /*CAIcon.Wifi*/ "\uF25C",
            /*CAIcon.Me*/ "\uF41A",
            /*CAIcon.SelectLayers*/ "mi_" + "\uE6B1",
            /*CAIcon.Move*/ "\uF263",
            /*CAIcon.Layer*/ "\uF228",
            /*CAIcon.Fullscreen*/ "sf_" + "\uDBC0\uDD4A",
            /*CAIcon.Eraser*/ "icon_" + "eraser",
            /*CAIcon.Rotate*/ "mi_" + "\uE419",
            /*CAIcon.Reset*/ "mi_" + "\uE5D5",
            /*CAIcon.Settings*/ "\uF4A6",
            /*CAIcon.TextAlignmentCenter*/ "mi_" + "\uE234",
            /*CAIcon.TextAlignmentLeft*/ "mi_" + "\uE236",
            /*CAIcon.TextAlignmentRight*/ "mi_" + "\uE237",
            /*CAIcon.TextAlignmentVerticalNone*/ "mi_" + "\uE14C",
            /*CAIcon.TextAlignmentVerticalCenter*/ "mi_" + "\uE259",
            /*CAIcon.TextAlignmentVerticalTop*/ "mi_" + "\uE25A",
            /*CAIcon.TextAlignmentVerticalBottom*/ "mi_" + "\uE258",
            /*CAIcon.Contrast*/ "mi_" + "\uE430",
            /*CAIcon.TextStyleRegular*/ "",
            /*CAIcon.TextStyleBold*/ "mi_" + "\uE238",
            /*CAIcon.TextStyleItalic*/ "mi_" + "\uE23F",
            /*CAIcon.TextStyleSmallCaps*/ "mi_" + "\uE262",
            /*CAIcon.Drawing*/ "icon_" + "draw",
            /*CAIcon.Opacity*/ "mi_" + "\uE91C",
            /*CAIcon.BrushSize*/ "mi_" + "\uE39E",
            /*CAIcon.Cancel*/ "\uF129",
            /*CAIcon.Done*/ "\uF121",
            /*CAIcon.BrushOpacity*/ "mi_" + "\uE3A6",
            /*CAIcon.Mirror*/ "mi_" + "\uE3E8",
            /*CAIcon.MirrorHorizontal*/ "mi_" + "\uE8D4",
            /*CAIcon.MirrorVertical*/ "mi_" + "\uE8D5",
            /*CAIcon.Ipad*/ "\uF1F9",
            /*CAIcon.IPhone*/ "\uF1FA",
            /*CAIcon.ShoppingCart*/ "icon_" + "premium",
            /*CAIcon.Previous*/ "mi_" + "\uE5C4",
            /*CAIcon.Next*/ "mi_" + "\uE5C8",
            /*CAIcon.Search*/ "\uF4A5 ",
            /*CAIcon.ARCamera*/ "icon_" + "arcamera",
            /*CAIcon.Reveal*/ "icon_" + "eraser_minus",
            /*CAIcon.Conceal*/ "icon_" + "eraser_plus",
            /*CAIcon.Face*/ "mi_" + "\uE87C",
            /*CAIcon.Visible*/ "mi_" + "\uE8F4",
            /*CAIcon.Hidden*/ "mi_" + "\uE8F5",
            /*CAIcon.EyeDropper*/ "mi_" + "\uE3B8",
            /*CAIcon.CleanSlate*/ "mi_" + "\uE3BF",
            /*CAIcon.Order*/ "\uF13F",
            /*CAIcon.OrderAscending*/ "\uF3D8",
            /*CAIcon.OrderDescending*/ "\uF3D0",
            /*CAIcon.Empty*/ "text_ ",
            /*CAIcon.BroserStyleTiles*/ "sf_" + "\uDBC0\uDDF7",
            /*CAIcon.BroserStyleStripes*/ "sf_" + "\uDBC0\uDEF2",
            /*CAIcon.Aperture*/ "text_ƒ",
            /*CAIcon.LinkedCamera*/ "mi_" + "\uE438",
            /*CAIcon.TextClear*/ "\uF128",
            /*CAIcon.CheckMark*/ "mi_" + "\uE836",
            /*CAIcon.CheckMarkSelected*/ "mi_" + "\uE86C",
            /*CAIcon.TextSize*/ "mi_" + "\uE245",
            /*CAIcon.Rotate3D*/ "mi_" + "\uE84D",
            /*CAIcon.Path*/ "mi_" + "\uE922",
            /*CAIcon.AnimationTiming*/ "mi_" + "\uE260",
            /*CAIcon.CaptureSettings*/ "sf_" + "\uDBC0\uDF06",
            /*CAIcon.Unchecked*/ "mi_" + "\uE836",
            /*CAIcon.SelectAll*/ "mi_" + "\uE86C",
            /*CAIcon.DeselectAll*/ "mi_" + "\uE836",
            /*CAIcon.SelectReverse*/ "\uF265",
            /*CAIcon.SelectBetween*/ "mi_" + "\uE8EC",
            /*CAIcon.CameraSwitch*/ "\uF49F",
            /*CAIcon.Error*/ "icon_" + "error",
            /*CAIcon.MousePointer*/ "icon_" + "mouse_pointer",
            /*CAIcon.TVSafe*/ "mi_" + "\uE63B",
            /*CAIcon.Rotate180*/ "mi_" + "\uE5D5",
            /*CAIcon.Hand*/ "mi_" + "\uE925",
            /*CAIcon.AddProject*/ "\uF489",

            /* CAIcon.CloudOutline*/ "\uF409",
            /*CAIcon.Cloud*/ "\uF40C",
            /*CAIcon.CloudDownloadOutline*/ "\uF407",
            /*CAIcon.QuestionMark*/ "\uF444",
            /*CAIcon.OnionSkinEchoFrames1*/ "mi_" + "\uE3D0",
            /*CAIcon.OnionSkinEchoFrames3*/ "mi_" + "\uE3D2",
            /*CAIcon.OnionSkinEchoFrames5*/ "mi_" + "\uE3D5",

            /*CAIcon.PlayAsLoop*/ "icon_" + "playloop",
            /*CAIcon.PlayShort*/ "icon_" + "playshort",
            /*CAIcon.PlayWithLive*/ "mi_" + "\uE41B",
            /*CAIcon.PlayToBlack*/ "icon_" + "playtoblack",
            /*CAIcon.InsertStart*/ "text_[",
            /*CAIcon.InsertEnd*/ "text_]",

            /*CAIcon.Mute*/ "mi_" + "\uE04F",
            /*CAIcon.ToggleLive*/ "mi_" + "\uE915",

            /*CAIcon.Songs*/ "mi_" + "\uE063",
            /*CAIcon.PlayLists*/ "mi_" + "\uE03D",
            /*CAIcon.Artists*/ "mi_" + "\uE03F",
            /*CAIcon.Albums*/ "mi_" + "\uE019",

            /*CAIcon.Folder*/ "\uF139",
            /*CAIcon.TriangleUp*/ "\uF3D8",
            /*CAIcon.Checked*/ "\uF3FD",
            /*CAIcon.Info*/ "\uF14A",

            /*CAIcon.QualitySD*/ "text_SD",
            /*CAIcon.QualityHD*/ "text_HD",
            /*CAIcon.QualityHQ*/ "text_HQ",
            /*CAIcon.QualityRAW*/ "text_RAW",

            /*CAIcon.Home*/ "\uF144",
            /*CAIcon.Tips*/ "mi_" + "\uE79A",
             /*CAIcon.Close*/ "\uF404",
            /*CAIcon.ShapeChatbox*/ "mi_" + "\uE0CA",
            /*CAIcon.ShapeArrow*/ "mi_" + "\uF1E5",
            /*CAIcon.ShapeStar*/ "mi_" + "\uF0EC",
            /*CAIcon.ShapeForm*/ "mi_" + "\uEA00",
            /*CAIcon.Vibrance*/ "mi_" + "\uE427",
            /*CAIcon.Gradient*/ "mi_" + "\uE3E9",
            /*CAIcon.Mouth*/ "icon_" + "mouth",
            /*CAIcon.Eyes*/ "icon_" + "eyes",
            /*CAIcon.Sticker*/ "icon_" + "sticker",
            /*CAIcon.AspectHDTV*/ "icon_" + "aspect_hdtv",
            /*CAIcon.AspectCinema*/ "icon_" + "aspect_cinema",
            /*CAIcon.AspectPortrait*/ "icon_" + "aspect_portrait",
            /*CAIcon.AspectSquare*/ "icon_" + "aspect_square",
            /*CAIcon.AspectTV*/ "icon_" + "aspect_tv",
            /*CAIcon.AspectWidescreen*/ "icon_" + "aspect_widescreen",
            /*CAIcon.FadeNone*/ "icon_" + "fade_none",
            /*CAIcon.FadeIn*/ "icon_" + "fade_in",
            /*CAIcon.FadeOut*/ "icon_" + "fade_out",
            /*CAIcon.FadeInOut*/ "icon_" + "fade_in_out",
            /*CAIcon.WBAuto*/ "icon_" + "wb_auto",
            /*CAIcon.WBLocked*/ "\uF458",
            /*CAIcon.WB3000*/ "mi_" + "\uE42E",
            /*CAIcon.WB4000*/ "icon_" + "wb_4000",
            /*CAIcon.WB5000*/ "mi_" + "\uE436",
            /*CAIcon.WB6000*/ "mi_" + "\uE430",
            /*CAIcon.WB7000*/ "icon_" + "wb_7000",
            /*CAIcon.WB8000*/ "icon_" + "wb_8000",
            /*CAIcon.GuideLevel*/ "mi_" + "\uE076",
            /*CAIcon.RemoteShutter*/ "mi_" + "\uE8C7",
            /*CAIcon.Update*/ "\uF3A8",

            /*CAIcon.VideoCodec*/ "mi_" + "\uE661",
            /*CAIcon.Apperance*/ "\uF4B1",
            /*CAIcon.ModeAuto*/ "text_AUTO",
            /*CAIcon.ModeAL*/ "text_AL",
            /*CAIcon.ModeP*/ "text_P",
            /*CAIcon.ModeM*/ "text_M",

            /*CAIcon.Purchase*/ "\uF119",
            /*CAIcon.Privacy*/ "mi_" + "\uE0DA",
            /*CAIcon.PhotosApp*/ "icon_" + "photos_app",

            /*CAIcon.MaskCinema*/ "icon_" + "mask_1",
            /*CAIcon.MaskSquare*/ "icon_" + "mask",
            /*CAIcon.MaskPortrait*/ "icon_" + "mask_",
            /*CAIcon.MaskTV*/ "icon_" + "mask",
            /*CAIcon.MaskWidescreen*/ "icon_" + "mask_",
            /*CAIcon.Split*/ "icon_" + "split",
            /*CAIcon.CaptureMode*/ "text_M",
            /*CAIcon.Clock*/ "\uF26E",
            /*CAIcon.InfoOutline*/ "\uF44D",
            /*CAIcon.PreviewAuto*/ "text_AUTO",
            /*CAIcon.PreviewLow*/ "text_LOW",
            /*CAIcon.PreviewHigh*/ "text_HIGH",
            /*CAIcon.Quality4KPlus*/ "text_4K+",
            /*CAIcon.File*/ "\uF41C",
            /*CAIcon.Wait*/ "mi_" + "\uE88B",
            /*CAIcon.FullscreenExit*/ "sf_" + "\uDBC0\uDD84",
            /*CAIcon.FullscreenBackward*/ "sf_" + "\uDBC0\uDE8E",
            /*CAIcon.FullscreenForward*/ "sf_" + "\uDBC0\uDE90",
            /*CAIcon.Library*/ "mi_" + "\uE04A",
            /*CAIcon.Language*/ "mi_" + "\uE8E2",
            /*CAIcon.Windows_Share*/ "win_" + "\uE72D",
            /*CAIcon.ChrevronLeft */ "mi_" + "\uE314",
            /*CAIcon.ChrevronRight*/ "mi_" + "\uE315",
            /*CAIcon.SideBarRight*/ "sf_" + "\uDBC3\uDC65",

            /*CAIcon.SDCard*/ "mi_" + "\uE1C2",
            /*CAIcon.ControlPoints*/ "mi_" + "\uE062",
            /*CAIcon.EyeGlasses*/ "icon_" + "glasses",
            /*CAIcon.Beard */ "icon_" + "beard",
            /*CAIcon.NoCamera*/ "mi_" + "\uE04C",
            /*CAIcon.AlignmentHorizontalRight*/ "icon_" + "align_right",
            /*CAIcon.AlignmentHorizontalLeft*/ "icon_" + "align_left",
            /*CAIcon.TextEffect*/ "mi_" + "\uE165",
            /*CAIcon.AlignmentHorizontalCenter*/ "icon_" + "horizontal_align_center",
            /*CAIcon.Arrows*/ "mi_" + "\uE0E4",
            /*CAIcon.Symbols*/ "mi_" + "\uE799",
            /*CAIcon.Forms*/ "mi_" + "\uE1BD",
            /*CAIcon.Rotate90Clockwise*/ "mi_" + "\uE41A",
            /*CAIcon.Rotate90Counterclockwise*/ "mi_" + "\uE419",
            /*CAIcon.AspectMask*/ "icon_" + "aspect_mask",
            /*CAIcon.Watermark*/ "mi_" + "\uE911",
            /*CAIcon.GotoPlayhead*/ "mi_" + "\uE5DC",
            
            // for matte und color key
            /*CAIcon.None*/ "",
            /*CAIcon.GarbageMatte*/ "mi_" + "\uE421",
            /*CAIcon.ColorFill*/ "mi_" + "\uE23A",
            /*CAIcon.Eyedropper*/ "mi_" + "\uE3B8",
            /*CAIcon.SelectArea*/ "mi_" + "\uEF52", 
            /*CAIcon.KeepGarbageMatte*/ "mi_" + "\uE250",
            /*CAIcon.SocialMedia*/ "mi_" + "\uF233",
            /*CAIcon.CameraModeAuto*/ "icon_" + "camera_smart",
            "",
        };
}
