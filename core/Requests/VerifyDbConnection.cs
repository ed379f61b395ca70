using System.Data.SqlClient;
using System.Threading;
using Installer;

namespace BrokerRequests
{
    /// <summary>
    /// Opens a connection with the request element's ConnectionString; failing to open ends it Failed with the server's message.
    /// As VerifySqlAuthMode it also ends Failed unless the login is sysadmin and the server takes SQL Server logins.
    /// </summary>
    public class VerifyDbConnection : Request
    {
        protected internal override RequestResultState Execute(CancellationToken cancel, out string reason)
        {
            reason = null;
            using (SqlConnection connection = new SqlConnection(BrokerXml.GetAttributeValue(RequestElement, "ConnectionString")))
            {
                connection.Open();
                if (RequestElement.Name != "VerifySqlAuthMode")
                {
                    return RequestResultState.Completed;
                }

                SqlCommand command = new SqlCommand(
                    "SELECT IS_SRVROLEMEMBER('sysadmin'), CONVERT(int, SERVERPROPERTY('IsIntegratedSecurityOnly'))", connection);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    if (reader.GetInt32(0) != 1)
                    {
                        reason = "The login is not a member of the sysadmin role.";
                        return RequestResultState.Failed;
                    }
                    if (reader.GetInt32(1) != 0)
                    {
                        reason = "The server accepts Windows authentication only.";
                        return RequestResultState.Failed;
                    }
                }
            }
            return RequestResultState.Completed;
        }
    }
}
