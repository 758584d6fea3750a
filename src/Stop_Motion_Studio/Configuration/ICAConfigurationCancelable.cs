/*
 * Interface for configuration changes that can either be cancelled or committed.
 */
namespace Stop_Motion_Studio.Configuration
{
    public interface ICAConfigurationCancelable
    {
        void CancelConfiguration();
        void CommitConfiguration();
    }
}
