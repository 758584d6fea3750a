/*
 * Contract for a configuration control to supply its icon and its title.
 */
namespace StopMotionStudio.Configuration
{
    public interface ICAConfigurationControl
    {
        Stop_Motion_Studio.Util.CAIconProvider.CAIcon GetIcon();
        string GetTitle();
    }
}
