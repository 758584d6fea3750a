/*
 * A selection control with three text alignment choices, center, left and right, each keyed by its
 * CATextAlignment value. When the selection changes, the item's Identifier is cast back to
 * CATextAlignment and passed to the action given through SetAction. SetTextAlignment only moves
 * the selected item. Item text blocks get a material-font style from the application resources.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;

namespace StopMotionStudio.Painter;

class CAPainterTextAlignmentSelectionView : CASelectionViewControl, ICAConfigurationCancelable
{
    Action<CATextAlignment> mAction;

    public CAPainterTextAlignmentSelectionView()
    {
        InitializeComponent();
        Icon = CAIconProvider.CAIcon.TextAlignmentCenter;
        Title = CALocalize.LocalizedString("Alignment");

        var items = new List<CASelectionItem>();
        items.Add(new CASelectionItem(CATextAlignment.Center, null, CALocalize.LocalizedString("Align Center"), "\ue234"));
        items.Add(new CASelectionItem(CATextAlignment.Left, null, CALocalize.LocalizedString("Align Left"), "\ue236"));
        items.Add(new CASelectionItem(CATextAlignment.Right, null, CALocalize.LocalizedString("Align Right"), "\ue237"));
        SetItems(items);

        DidChangeBlock = (name) =>
        {
            CATextAlignment alignment = (CATextAlignment)name.Identifier;
            // mAction is invoked without a null check, so SetAction must be called before the user
            // can pick an item.
            mAction(alignment);
        };
    }

    protected override void RenderTextBlock(TextBlock textBlock, CASelectionItem item)
    {
        base.RenderTextBlock(textBlock, item);
        textBlock.Style = (Style)Application.Current.Resources["CASelectionViewItemMaterialFontStyle"];
    }

    public void SetAction(Action<CATextAlignment> action)
    {
        mAction = action;
    }

    public void SetTextAlignment(CATextAlignment alignment)
    {
        SetSelectedIdentifier(alignment);
    }



    #region ICAConfigurationCancelable

    /// <summary>
    /// Both are empty: each choice is passed to mAction as it happens, so nothing is held back to
    /// commit or undo.
    /// </summary>
    public void CancelConfiguration()
    {
    }

    public void CommitConfiguration()
    {
    }

    #endregion

}
