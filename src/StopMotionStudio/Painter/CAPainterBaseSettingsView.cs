/*
 * Acts as a template for layer settings panels: ConfigurationForLayer creates a configuration view
 * control, stamps it with the subclass's ID and fills it with the subclass's list of controls.
 * Subclasses override GetConfigurationID and GetConfigurations; the base class alone yields
 * "base-settings" and an empty panel.
 */
using System.Collections.Generic;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.Configuration;
using StopMotionStudio.Util;

namespace StopMotionStudio.Painter
{
    class CAPainterBaseSettingsView
    {
        protected CAConfigurationViewControl mConfigurationViewControl;

        public virtual CAConfigurationViewControl ConfigurationForLayer()
        {
            // Each call builds a fresh control and replaces the stored one, so earlier panels are
            // no longer referenced by this object.
            mConfigurationViewControl = new CAConfigurationViewControl();
            mConfigurationViewControl.ConfigurationID = this.GetConfigurationID();
            mConfigurationViewControl.SetConfiguration(GetConfigurations());
            return mConfigurationViewControl;
        }

        protected virtual string GetConfigurationID()
        {
            return "base-settings";
        }

        protected virtual List<ICAConfigurationControl> GetConfigurations()
        {
            return new List<ICAConfigurationControl>();
        }
    }
}
