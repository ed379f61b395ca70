/*
 * Lifecycle states of one request row, from Pending to a final result.
 */
namespace Installer
{
    public enum RequestStatus
    {
        Pending,
        Running,
        Canceling,
        Canceled,
        Completed,
        Warning,
        Failed,
        Skip,
    }

}
