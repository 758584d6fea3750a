/*
 * Enumerates the possible states of a license.
 */
namespace Stop_Motion_Studio.Store
{
    public enum LicenseStatus
    {
        /// <summary>
        /// Valid is 0, so a default LicenseStatus value reads as Valid.
        /// </summary>
        Valid = 0
    , Revoked
    , Expired
    , GracePeriod
    , Offline,
        Error
    }
}
