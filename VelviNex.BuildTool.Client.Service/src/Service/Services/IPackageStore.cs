/*
 * Asynchronous build package store contract. AddAsync completes with a Guid, GetAsync looks a
 * package up by Guid, and HouseKeepAsync takes only a cancellation token.
 */
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Models;
using System;
using System.Collections.Concurrent;
using System.Data.SqlTypes;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Service.Services
{
    public interface IPackageStore
    {
        Task<Guid> AddAsync(BuildPackage package, CancellationToken cancellationToken = default);

        Task<BuildPackage> GetAsync(Guid packageId, CancellationToken cancellationToken = default);

        Task HouseKeepAsync(CancellationToken cancellationToken = default);
    }
}
