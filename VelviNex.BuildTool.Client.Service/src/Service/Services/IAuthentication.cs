/*
 * Asynchronous check that reports, as a boolean, whether the given credentials grant access, with
 * an optional cancellation token.
 */
using VelviNex.BuildTool.Core.Execution;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Service.Services
{
    public interface IAuthentication
    {
        Task<bool> CheckAccessAsync(IFinancialsCredentials credentials, CancellationToken cancellationToken = default);
    }
}
