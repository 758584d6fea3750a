/*
 * Builds the painter's shape picker as a sidebar menu. Prepare creates four category entries, each
 * with a sidebar icon and an action stored in its Tag. When a category is chosen, that action
 * builds the category's shape list and pushes a detail selection controller titled with the
 * entry's label. Every shape is a CAPainterShapeItem holding one character and the name of the
 * font that draws it, so a category is a string of characters walked in order.
 * DidSelectThemeHandler is handed to each detail controller as it is opened, which is how a picked
 * shape reaches the caller.
 */
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.UI;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;

namespace StopMotionStudio.Painter;

class CAPainterShapeSelectionSideBarMenuViewController : CASideBarMenuViewController
{


    /// <summary>
    /// Read when a category is opened, not when Prepare runs, so a handler assigned after Prepare
    /// still reaches the detail controllers; a null value is passed on as is.
    /// </summary>
    public Action<CAPainterShapeItem> DidSelectThemeHandler;

    public void SetNavigationView(CANavigationView navigationView)
    {
        // The title is a fixed string, while the right button text goes through localization.
        navigationView.Title = "Shapes";
        navigationView.ButtonRightItem.Content = CALocalize.Localize("Cancel");
    }

    protected override string GetConfigurationTitle()
    {
        return "Shapes";
    }

    public async  override void Prepare()
    {
        CAIconProvider iconProvider = new CAIconProvider();

        var titlesAndCredits = new List<CASelectionItem>();

        // The number is the entry's identifier; the four categories use 0 to 3 in the order they
        // are listed.
        var itemTitles = new CASelectionItem(0);
        itemTitles.SetName("Speech Bubbles");
        // The Tag holds the action run when the entry is chosen; the shape list is built only
        // then, so each opening creates a fresh list and a new detail controller.
        itemTitles.Tag = () =>
        {
            var shapes = GetSpeechBubbleItems();
            var shapeSelector = new CAPainterShapeelectionViewController(itemTitles.Label, shapes);
            shapeSelector.DidSelectThemeHandler = DidSelectThemeHandler;
            ShowDetailViewController(shapeSelector);
        };
        // Icons are awaited one after another, so the group fills in the fixed order Speech
        // Bubbles, Arrows, Symbols, Blocks.
        itemTitles.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.ChatBox, CAColor.SytemOrange);
        titlesAndCredits.Add(itemTitles);


        var itemArrows = new CASelectionItem(1);
        itemArrows.SetName("Arrows");
        itemArrows.Tag = () =>
        {
            var shapes = GetArrows();
            var shapeSelector = new CAPainterShapeelectionViewController(itemArrows.Label, shapes);
            shapeSelector.DidSelectThemeHandler = DidSelectThemeHandler;
            ShowDetailViewController(shapeSelector);
        };
        itemArrows.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Arrows, CAColor.SytemPurple);
        titlesAndCredits.Add(itemArrows);


        var itemSymbols = new CASelectionItem(2);
        itemSymbols.SetName("Symbols");
        itemSymbols.Tag = () =>
        {
            var shapes = GetSymbols();
            var shapeSelector = new CAPainterShapeelectionViewController(itemSymbols.Label, shapes);
            shapeSelector.DidSelectThemeHandler = DidSelectThemeHandler;
            ShowDetailViewController(shapeSelector);
        };
        itemSymbols.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Symbols, CAColor.SytemGreen);
        titlesAndCredits.Add(itemSymbols);


        var itemBlocks = new CASelectionItem(3);
        itemBlocks.SetName("Blocks");
        itemBlocks.Tag = () =>
        {
            var shapes = GetBlocks();
            var shapeSelector = new CAPainterShapeelectionViewController(itemBlocks.Label, shapes);
            shapeSelector.DidSelectThemeHandler = DidSelectThemeHandler;
            ShowDetailViewController(shapeSelector);
        };
        itemBlocks.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Forms, CAColor.SytemIndigo);
        titlesAndCredits.Add(itemBlocks);

        

        // All four entries go in as a single group of options.
        options.Add(titlesAndCredits);

        headers.AddRange(new List<string> { "Shapes", "Background", "Media" });

        // Runs last, once options and headers have been filled in.
        base.Prepare();
    }




/// <summary>
/// Each character of the string becomes one shape drawn with the same font; escape sequences such
/// as \" and \\ count as one character each, so this list has 17 items.
/// </summary>
List<CAPainterShapeItem> GetSpeechBubbleItems()
    {
        var shapes = new List<CAPainterShapeItem>();
        var letters = "()+#:%\"xv{\\PNRTJs";
        for (int i = 0; i < letters.Length; i++)
        {

            char letter = letters[i];
            string code = letter.ToString();
            var shapeItem = new CAPainterShapeItem
            {
                code = code,
                font = "CarrBalloons"
            };

            shapes.Add(shapeItem);
        }

        return shapes;
    }

    /// <summary>
    /// Same pattern: one shape per character, all sharing one font, in string order.
    /// </summary>
    List<CAPainterShapeItem> GetArrows()
    {
        var shapes = new List<CAPainterShapeItem>();
        var letters = "!\"#$%&'()*+,-./01234;:=>?@STUVWXYZ[\\$~^abcdefghijkoqrstuvwxyz{|}";
        for (var i = 0; i < letters.Length; i++)
        {
            var shapeItem = new CAPainterShapeItem
            {
                code = letters[i].ToString(),
                font = "PWFreeArrows"
            };

            shapes.Add(shapeItem);
        }

        return shapes;
    }
    List<CAPainterShapeItem> GetBlocks()
    {
        var shapes = new List<CAPainterShapeItem>();
        var letters = "ABCDEFHIJKLMNOPQRSTUVWXYZabcdefghijkopqrtuvwxyz";
        for (var i = 0; i < letters.Length; i++)
        {
            var shapeItem = new CAPainterShapeItem
            {
                code = letters[i].ToString(),
                font = "Elbow-c64"
            };

            shapes.Add(shapeItem);
        }

        return shapes;
    }
    /// <summary>
    /// Concatenates four runs, each tied to its own font, so a character present in several strings
    /// (A is in all four) yields a different shape per font; the total is 10 + 10 + 47 + 47 = 114
    /// items.
    /// </summary>
    List<CAPainterShapeItem> GetSymbols()
    {
        var shapes = new List<CAPainterShapeItem>();


        var letters = "ABDEFGHIPQ";
        for (int i = 0; i < letters.Length; i++)
        {
            var shapeItem = new CAPainterShapeItem
            {
                code = letters[i].ToString(),
                font = "comicfx"
            };

            shapes.Add(shapeItem);
        }

        letters = "12356ABCDE";
        for (int i = 0; i < letters.Length; i++)
        {
            var shapeItem = new CAPainterShapeItem
            {
                code = letters[i].ToString(),
                font = "ca font"
            };

            shapes.Add(shapeItem);
        }

        letters = "ABCDEFHIJKLMNOPQRSTUVWXYZabcdefghijkopqrtuvwxyz";
        for (int i = 0; i < letters.Length; i++)
        {
            var shapeItem = new CAPainterShapeItem
            {
                code = letters[i].ToString(),
                font = "symbols-rock"
            };

            shapes.Add(shapeItem);
        }

        letters = "ABCDEFHIJKLMNOPQRSTUVWXYZabcdefghijkopqrtuvwxyz";
        for (int i = 0; i < letters.Length; i++)
        {
            var shapeItem = new CAPainterShapeItem
            {
                code = letters[i].ToString(),
                font = "Tombats-One"
            };

            shapes.Add(shapeItem);
        }

        return shapes;
    }
}
