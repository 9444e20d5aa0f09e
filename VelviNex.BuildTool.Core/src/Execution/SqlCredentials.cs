using System.Net.Sockets;
using System.Security.Cryptography;

namespace VelviNex.BuildTool.Core.Execution
{
    /// <summary>
    /// Provides a set of credentials for accessing a Microsoft SQL database.
    /// </summary>
    public class SqlCredentials
    {
        /// <summary>
        /// Gets the User name for SQL login, or null if integrated or PSF credentials are being used.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Gets the password for connecting to the SQL instance, or null if integrated or PSF credentials are being used.
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Gets a value indicating whether the operating system credentials are being used.
        /// </summary>
        public bool UseIntegratedSecurity { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlCredentials"/> class.
        /// </summary>
        /// <param name="userName">The username</param>
        /// <param name="password">The password</param>
        /// <param name="useIntegratedSecurity">True to indicate operating system credentials are in use, otherwise False.</param>
        public SqlCredentials(string userName = null, string password = null, bool useIntegratedSecurity = false)
        {
            // Every argument is optional. An instance with no user name is still non-null, so
            // DatabaseAccess does not fall back to the PSFDBA lookup; it then sets neither user
            // nor password.
            UserName = userName;
            Password = password;
            UseIntegratedSecurity = useIntegratedSecurity;
        }

    }
}
