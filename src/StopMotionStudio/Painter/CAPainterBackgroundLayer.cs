/*
 * Provides an image layer whose picture is either a solid colour or a named asset, with
 * mBackgroundImageName recording which: a name starting with "#" is a hex colour, and anything
 * else is an asset name. Load and Encode round-trip that name through a "background-color" colour
 * dictionary or an "image" string entry. The setters are async void, so the bitmap may be replaced
 * after the call has returned, and asset load failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.UI;
using calvirix.stopmotionstudio.util;
using calvirix.stopmotionstudio.log;
using Stop_Motion_Studio.Util;


namespace StopMotionStudio.Painter
{
    /* this is the background of a painter document.  It is a single image. */
    class CAPainterBackgroundLayer : CAPainterImageLayer
    {
        private string mBackgroundImageName;

        public CAPainterBackgroundLayer(CASize size) : base(size)
        {
            // The default starts with "#", so it takes the solid-colour path and yields a 1×1
            // bitmap of that colour.
            SetImageBackgroundName("#e44913");
            EncodeDefault();
        }

        /// <summary>
        /// If a dictionary has both "image" and "background-color", only the colour is applied
        /// and wins.
        /// </summary>
        public async override Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);
            if (dict.ContainsKey("image") && !dict.ContainsKey("background-color"))
            {
                mBackgroundImageName = dict["image"] as string;
                SetImageBackgroundName(mBackgroundImageName);
            }
            if (dict.ContainsKey("background-color"))
            {
                Color color = CAColor.GetColorFromDictonary((Dictionary<string, object>)dict["background-color"]);
                mBackgroundImageName = CAColor.ToHexString(color);
                SetImageBackgroundName(mBackgroundImageName);
            }
        }
        public async override Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            Dictionary<string, object> dict = await base.Encode(false);
            // A missing name falls back to the same default colour the constructor uses.
            if (mBackgroundImageName == null)
            {
                mBackgroundImageName = "#e44913";
            }
            // A colour name is written as a colour dictionary under "background-color"; an asset
            // name overwrites whatever "image" entry the base encoder produced.
            if (mBackgroundImageName.StartsWith("#"))
            {
                dict.Add("background-color", CAColor.GetDictionaryForColor(CAColor.FromString(mBackgroundImageName)));
            }
            else
            {
                // Removing first is needed because Dictionary.Add throws when the key already
                // exists.
                dict.Remove("image");
                dict.Add("image", mBackgroundImageName);
            }
            return dict;
        }

        /* sets the background image to color. */
        public async void SetImageBackgroundColor(Color color)
        {
            // The name is stored as a hex string, so Encode later writes this layer as a colour
            // rather than as an asset.
            mBackgroundImageName = CAColor.ToHexString(color);
            SetImage(await CAImageUtil.CreateSoftwareBitmapWithColor(new CASize(1, 1), color));
        }

        /* sets the background image to an asset file, specified by name */
        public async void SetImageBackgroundName(string backImageName)
        {
            // Null or empty names are ignored, and the previous name and image are kept.
            if (string.IsNullOrEmpty(backImageName)) { return; }
            // The name is stored before the asset loads, so Encode still writes it even if loading
            // fails.
            mBackgroundImageName = backImageName;
            if (backImageName.StartsWith("#"))
            {
                SetImageBackgroundColor(CAColor.FromString(backImageName));
                return;
            }
            try
            {
                SetImage(await CAFileManager.GetSoftwareBitmapFromFileAsync(CAFileManager.GetAssetFile(backImageName)));
            }
            catch (Exception ex)
            {
                DLog.Exception(ex);
            }
        }

        public override bool CanCopy() { return true; }
        public override bool CanDelete() { return true; }

        public override CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.Image;
        }
        public override CAIconProvider.CAIcon GetLayerIcon()
        {
            return CAIconProvider.CAIcon.Image;
        }
    }
}
