/*
 * Strongly typed SignalR hub for IPackageStatusClient; it defines no server-callable methods.
 */
using Microsoft.AspNetCore.SignalR;

namespace VelviNex.BuildTool.Client.Service.Hubs;

public class PackageStatusHub : Hub<IPackageStatusClient>
{
    
}
