// Stands in for MAUI Essentials' Connectivity: this machine is online.
using Microsoft.Maui.Networking;

namespace TiemposMaui.Host;

public sealed class Conectividad : IConnectivity
{
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;

    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}
