/*
 * Named options holding the hub connection builder callbacks collected for one SignalR client.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR.Client;

namespace VelviNex.BuildTool.Client.Tray.Services.SignalR;

public class SignalRClientFactoryOptions
{
    public List<Action<IHubConnectionBuilder>> ClientActions { get; } = new List<Action<IHubConnectionBuilder>>();
}
