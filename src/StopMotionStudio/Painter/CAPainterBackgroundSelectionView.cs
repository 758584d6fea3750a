/*
 * Provides a picker that hands the chosen item's identifier, cast to string, to the callback given
 * in SetAction. That callback is called directly on every change, so SetAction must run before the
 * user picks anything. Cancel and commit do nothing, so each pick takes effect at once.
 */
using System.Collections.Generic;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using System;

namespace StopMotionStudio.Painter
{
    class CAPainterBackgroundSelectionView : CASelectionViewControl, ICAConfigurationCancelable
    {
        private Action<string> mAction;

        public CAPainterBackgroundSelectionView(List<CASelectionItem> items, CAIconProvider.CAIcon icon, string label)
        {
            Icon = icon;
            Title = label;
            SetItems(items);
            DidChangeBlock = (item) =>
            {
                // Throws InvalidCastException if an item's Identifier is not a string.
                string name = (string)item.Identifier;
                mAction(name);
            };
        }

        public void SetAction(Action<string> action)
        {
            mAction = action;
        }

        public void SetTextStyle(CATextStyle style)
        {
            SetSelectedIdentifier(style);
        }

        public void CancelConfiguration() { }
        public void CommitConfiguration()
        {
        }
    }
}
