/*
 * Fills a drawing surface with non-interactive guide layers decoded from the project's guides
 * file, or from a bundled default file, and keeps aspect-mask layers in step with the project's
 * mask setting. PrepareForProject stores the project and starts the asynchronous Load. Load sizes
 * the surface to the project image size and creates one control for each supported layer entry.
 * Only after all layers are built does it subscribe to mask-change notifications. Unload runs from
 * the control's Unloaded event: it clears the project reference, unsubscribes and removes the
 * layers. Load compares the stored project after each await, so a load overtaken by Unload or by
 * another project stops early.
 */
using Stop_Motion_Studio.Painter.Animation_Guides;
using StopMotionStudio.Painter;
using StopMotionStudio.Util;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.UI.Xaml;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using calvirix.stopmotionstudio.project;

namespace calvirix.stopmotion.frameeditor;

public sealed partial class CAAnimationGuideView : UserControl
{
    /// <summary>
    /// Project currently shown, or null after Unload. Load compares it with the project it started
    /// for to tell whether it was replaced during an await.
    /// </summary>
    private CAProject mProject;

    public CAAnimationGuideView()
    {
        InitializeComponent();

        // Ties teardown to the control leaving the visual tree, which also drops the notification
        // registration made at the end of Load.
        Unloaded += (s, e) => Unload();
    }

    public void PrepareForProject(CAProject project)
    {
        mProject = project;
        // The project must be stored before Load runs, because Load reads mProject rather than a
        // parameter to find the guides path.
        Load(project.GetProjectImageSize());
    }

    public void Unload()
    {
        mProject = null;
        CANotificationManager.UnregisterObserver(this);
        ViewDraw.Children.Clear();
    }

    private void NotificationDidChangeMask(object sender, Dictionary<string, object> userData)
    {
        // A notification may carry the new mask name itself. Without one, the project's current
        // MaskRatioName is used, and nothing happens when no project is set.
        if (userData.TryGetValue("identifier", out object obj))
        {
            string identifier = Convert.ToString(obj);
            UpdateAspectRatio(identifier);
        }
        else
        {
            if (mProject == null)
            {
                return;
            }
            UpdateAspectRatio(mProject.MaskRatioName);
        }
    }

    private void UpdateAspectRatio(string identifier)
    {
        // Only aspect guide layers react to the mask name; all other layer types are left
        // untouched.
        foreach (var view in ViewDraw.Children)
        {
            if (view is CAPainterGuideAspectLayer)
            {
                ((CAPainterGuideAspectLayer)view).MaskIdentifier = identifier;
            }
        }
    }

    /// <summary>
    /// Diese Funktion wertet die 'guides.dp3' Datei aus, dekodiert alle Layer
    /// und erstellt für jeden Layer einen passenden Control.
    /// </summary>
    /// <param name="size">Die größe der Animations-Hilfe.</param>
    private async void Load(CASize size)
    {
        // Size the draw view as the work with the same size.
        ViewDraw.Width = size.Width;
        ViewDraw.Height = size.Height;

        // Load the guides

        CAProject project = mProject;
        Dictionary<string, object> dictionary = null;
        // A project-specific guides file wins. A missing or unreadable one falls back to the
        // bundled default, and if that also yields nothing, no layers are created.
        string filepath = project.GetFilePath(CAPainterPage.GUIDES_DP3_FILE_NAME);
        if (File.Exists(filepath))
        {
            dictionary = CAFileManager.GetDictonaryFromFile(filepath);
        }
        if (null == dictionary)
        {
            dictionary = CAFileManager.GetDictonaryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raw", "guides.dp3"));
        }
        if (null == dictionary)
        {
            return;
        }

        // Expects the decoded dictionary to hold a "data" dictionary with a "layer" array; each
        // entry becomes one control, in file order.
        object[] layers = (object[])(dictionary["data"] as Dictionary<string, object>)["layer"];

        List<object> layers2 = new List<object>(layers);
        for (int index = 0; index < layers2.Count; index++)
        {
            Dictionary<string, object> layerDict = layers2[index] as Dictionary<string, object>;
            CAPainterLayer.CAPainterLayerType layerType = (CAPainterLayer.CAPainterLayerType)layerDict["layer-type"];

            // The control is already added to ViewDraw here, before its content loads. Unsupported
            // types come back as null and are skipped.
            CAPainterLayer layer = CreateLayerWithType(layerType, size);
            if (layer == null) continue;

            await layer.Load(layerDict);
            // If Unload or a new PrepareForProject ran during the await, this load is stale and
            // stops without applying the mask or registering for notifications.
            if (mProject != project) return;

            if (layerType == CAPainterLayer.CAPainterLayerType.GuideCameraInfo)
            {
                CAPainterGuideCameraInfoLayer guide = (CAPainterGuideCameraInfoLayer)layer;
                // Camera info guides are started as soon as they are loaded. Video guides also
                // need the project to load their media, and get the same stale check afterwards.
                guide.Run();
            }
            if (layerType == CAPainterLayer.CAPainterLayerType.GuideMediaVideo)
            {
                CAPainterGuideMediaVideoLayer guide = (CAPainterGuideMediaVideoLayer)layer;
                await guide.LoadMedia(project);
                if (mProject != project) return;
            }

            // Disable all layers. They are not interactive.
            layer.SetEnabled(false);
        }

        // Applies the current mask once, after all layers exist, and only then listens for later
        // changes.
        string identifier = mProject.MaskRatioName;
        UpdateAspectRatio(identifier);

        CANotificationManager.RegisterObserver(this, "NotificationDidChangeMask", NotificationDidChangeMask, null);
    }

    private CAPainterLayer CreateLayerWithType(CAPainterLayer.CAPainterLayerType layerType, CASize size)
    {
        CAPainterLayer layer = null;

        switch (layerType)
        {
            case CAPainterLayer.CAPainterLayerType.Drawing:
                layer = new CAPainterDrawLayer(size);
                break;
            case CAPainterLayer.CAPainterLayerType.GuideGrid:
                layer = new CAPainterGuideGridLayer(size);
                break;
            case CAPainterLayer.CAPainterLayerType.GuideTVSafe:
                layer = new CAPainterGuideTVSafeLayer(size);
                break;
            case CAPainterLayer.CAPainterLayerType.GuideAspect:
                layer = new CAPainterGuideAspectLayer(size);
                break;
            case CAPainterLayer.CAPainterLayerType.GuideCurve:
                layer = new CAPainterGuideCurveLayer(size);
                break;
            case CAPainterLayer.CAPainterLayerType.GuideMediaImage:
                layer = new CAPainterGuideMediaImageLayer(size);
                break;
            case CAPainterLayer.CAPainterLayerType.GuideMediaVideo:
                layer = new CAPainterGuideMediaVideoLayer(size);
                break;
            case CAPainterLayer.CAPainterLayerType.GuideCameraInfo:
                layer = new CAPainterGuideCameraInfoLayer(size);
                break;
            case CAPainterLayer.CAPainterLayerType.GuideSocialMedia:
                layer = new CAPainterGuideSocialMediaLayer(size);
                break;
            default:
                DLog.Debug("Layer not supported.");
                return null;
        }

        if (layer != null)
        {
            ViewDraw.Children.Add(layer);
        }

        return layer;
    }
}
