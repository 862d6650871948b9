// Device stand-in: a SECS/GEM connector belongs to another plug-in and talks to equipment; this one only
// keeps its connection state, so the host example and the tests have a connector to hand in.
using SDM.Core.Abstractions;

namespace Stubs.Devices;

public sealed class StandInConnector(string connectorId = "SecsGem", string displayName = "SECS/GEM 设备") : IAutomationConnector
{
    public string ConnectorId { get; } = connectorId;

    public string DisplayName { get; } = displayName;

    public bool IsConnected { get; private set; }

    public Task ConnectAsync()
    {
        IsConnected = true;
        return Task.CompletedTask;
    }

    public Task DisconnectAsync()
    {
        IsConnected = false;
        return Task.CompletedTask;
    }
}
