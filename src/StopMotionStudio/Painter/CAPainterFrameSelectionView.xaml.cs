/*
 * Provides a configuration page that shows the project's frames in a frame-by-frame view with
 * reordering turned off, under the given title and the frame-selected icon. Committing or
 * cancelling changes nothing here.
 */
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.Configuration;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using StopMotionStudio.FrameEditor;

namespace StopMotionStudio.Painter
{
    public sealed partial class CAPainterFrameSelectionView : UserControl, ICAConfigurationControl, ICAConfigurationCancelable
    {
        private CAProject mProject;
        private CAFrame mFrame;
        private string mFontIcon;
        private string mTitleText;
    
        public CAPainterFrameSelectionView(CAProject mProject, CAFrame mFrame, string label, string fontIcon)
        {
            this.mProject = mProject;
            this.mFrame = mFrame;
            this.mFontIcon = fontIcon;
            this.InitializeComponent();
            // The view is prepared with the project before reordering is switched off.
            this.FrameByFrameView.PrepareForProject(mProject);
            this.FrameByFrameView.CanReorderItems = false;
            this.mTitleText = label;
        }

        /// <summary>
        /// Empty because this control keeps no pending state of its own to roll back.
        /// </summary>
        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
        }

        public Stop_Motion_Studio.Util.CAIconProvider.CAIcon GetIcon()
        {
            return Stop_Motion_Studio.Util.CAIconProvider.CAIcon.FrameSelected;
        }

        public string GetTitle()
        {
            return mTitleText;
        }
    }
}
