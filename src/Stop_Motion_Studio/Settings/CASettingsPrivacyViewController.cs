/*
 * Points the acknowledgements-style page at the privacy text by returning the path of privacy.txt.
 */
using System;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.FrameEditor.ProjectSettings;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.Util;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Util;
using System.IO;

namespace Stop_Motion_Studio.Settings
{
    class CASettingsPrivacyViewController : CASettingsAcknowledgementsViewPage
    {
        protected override string GetFileName()
        {
            // The path is built from the application's base directory plus Assets/raw, so it
            // follows wherever the app's files are located.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raw", "privacy.txt");
        }
    }
}
