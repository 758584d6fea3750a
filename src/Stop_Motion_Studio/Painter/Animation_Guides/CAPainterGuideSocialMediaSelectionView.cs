/*
 * Offers a picker of the four platforms and reports the chosen one through a callback. Each item
 * carries a SocialMediaPlatform value as its identifier. The change handler casts that identifier
 * back and passes it to the action, so SetAction has to be called before the user picks.
 * SetPlatform selects an item by the same identifier without going through the callback path of a
 * user pick.
 */
using System;
using System.Collections.Generic;
using StopMotionStudio.Painter;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.util;


namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    class CAPainterGuideSocialMediaSelectionView : CASelectionViewControl
    {
        private calvirix.stopmotionstudio.util.CASize size = new calvirix.stopmotionstudio.util.CASize(152, 88);
        private CAPainterGuideGridLayer guideGridView;

        private Action<SocialMediaPlatform> mAction;

        public CAPainterGuideSocialMediaSelectionView()
        {
            InitializeComponent();
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.SocialMedia;
            Title = StopMotionStudio.Util.CALocalize.LocalizedString("Platform");

            {
                guideGridView = new CAPainterGuideGridLayer(size);

                var items = new List<CASelectionItem>();
                items.Add(new CASelectionItem(SocialMediaPlatform.TikTok, "TikTok", CAIconProvider.CAIcon.SocialMedia));
                items.Add(new CASelectionItem(SocialMediaPlatform.InstagramReels, "Instagram", CAIconProvider.CAIcon.SocialMedia));
                items.Add(new CASelectionItem(SocialMediaPlatform.YouTubeShorts, "YouTube", CAIconProvider.CAIcon.Youtube));
                items.Add(new CASelectionItem(SocialMediaPlatform.Universal, "Universal", CAIconProvider.CAIcon.SocialMedia));
                // Each label is replaced by its localized form before the items are handed to the
                // control.
                foreach (var item in items)
                {
                    item.Label = CALocalize.Localize(item.Label);
                }
                SetItems(items);

                // The identifier is cast straight to the enum, so it only works for items built
                // with SocialMediaPlatform identifiers as above.
                DidChangeBlock = (item) => {
                    var platform = (SocialMediaPlatform)item.Identifier;
                    mAction(platform);
                };
            }
        }

        public void SetAction(Action<SocialMediaPlatform> action)
        {
            mAction = action;
        }

        /// <summary>
        /// Takes the same enum values the items were created with, so any of the four platforms
        /// matches exactly one item.
        /// </summary>
        public void SetPlatform(SocialMediaPlatform platform)
        {
            SetSelectedIdentifier(platform);
        }
    }
}
