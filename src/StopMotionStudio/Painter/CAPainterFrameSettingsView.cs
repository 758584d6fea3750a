/*
 * Provides a painter settings panel that holds one frame selection page and follows playhead
 * moves. The constructor subscribes to "NotificationDidMovePlayhead". Each notification enables
 * the OK button unless the frame under the playhead is a capture frame. It also shows the preview
 * view only while the playhead is off the edited frame. Close must be called to remove the
 * subscription.
 */
using System.Collections.Generic;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using calvirix.stopmotion.frameeditor;
using calvirix.stopmotionstudio.project;
using Microsoft.UI.Xaml;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.log;

namespace StopMotionStudio.Painter
{
    internal class CAPainterFrameSettingsView : CAPainterBaseSettingsView
    {
        private CAProject mProject;
        private CAFrame mFrame;
        private string mLabel;
        private string mFontIcon;
        private CAPreviewView mFramePreviewView;

        public CAPainterFrameSettingsView(CAProject project, CAFrame frame, string label, string fontIcon, CAPreviewView framePreviewView)
        {
            this.mFrame = frame;
            this.mProject = project;
            this.mLabel = label;
            this.mFontIcon = fontIcon;
            this.mFramePreviewView = framePreviewView;

            // The subscription stays active until Close is called.
            CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", this.NotificationDidMovePlayhead);
        }

        protected override string GetConfigurationID()
        {
            return "painter-frame-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            List<ICAConfigurationControl> conigurationControls = new List<ICAConfigurationControl>();

            // A new selection view is built each time the configurations are requested.
            CAPainterFrameSelectionView settingsView = new CAPainterFrameSelectionView(this.mProject, this.mFrame, this.mLabel, this.mFontIcon);
            conigurationControls.Add(settingsView);

            return conigurationControls;
        }

        public void Close()
        {
            CANotificationManager.UnregisterObserver(this, "NotificationDidMovePlayhead");
        }

        /// <summary>
        /// userData must contain a CAFrame under "FRAME", because the cast and the indexer throw
        /// otherwise.
        /// </summary>
        private void NotificationDidMovePlayhead(object sender, Dictionary<string, object> userData)
        {
            CAFrame mFrame = (CAFrame)userData["FRAME"];
            // For example, moving onto a capture frame disables OK, and moving onto any other
            // frame type enables it.
            this.mConfigurationViewControl.IsOkButtonEnabled = (mFrame.type != CAFrame.FrameType.FrameTypeCapture);
            // The preview is fully visible on any other frame and fully hidden on the frame being
            // edited, which is compared by reference.
            this.mFramePreviewView.Opacity = (mFrame != this.mFrame) ? 1 : 0;
        }
    }
}
