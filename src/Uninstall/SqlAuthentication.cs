/*
 * Choices for how to sign in to SQL Server, with NotSet as default.
 */
namespace Installer
{
    public enum SqlAuthentication
    {
        NotSet,
        UseWindow,
        UsePassword,
    }
}
