/*
 * Tracks a product key check from NotSet through verifying to pass or fail.
 */
namespace Installer
{
    public enum ProductKeyVerifyStatus
    {
        NotSet,
        VerifiedOk,
        VerifiedFail,
        NeedVerify,
        Verifying,
    }
}
