// Stand-in for the Zeroconf package (not served by NuGet here): only the members that
// Titan_Core's TitanDiscoveryHelper calls. It browses mDNS for real through Makaretu.Dns.Multicast.
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using Makaretu.Dns;

namespace Zeroconf;

public interface IService
{
    /// <summary>The TXT key/value pairs, one dictionary per TXT record.</summary>
    IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
}

public interface IZeroconfHost
{
    string DisplayName { get; }
    string Id { get; }
    string IPAddress { get; }
    IReadOnlyDictionary<string, IService> Services { get; }
}

internal sealed record Service(IReadOnlyList<IReadOnlyDictionary<string, string>> Properties) : IService;

internal sealed record ZeroconfHost(string DisplayName, string Id, string IPAddress, IReadOnlyDictionary<string, IService> Services) : IZeroconfHost;

public static class ZeroconfResolver
{
    /// <summary>
    /// Queries the service type (for example "_calrelor._tcp.local.") and listens for scanTime;
    /// when nothing answered, waits retryDelayMilliseconds and asks again, up to retries times.
    /// </summary>
    public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(
        string protocol,
        TimeSpan scanTime = default,
        int retries = 2,
        int retryDelayMilliseconds = 2000,
        Action<IZeroconfHost>? callback = null,
        CancellationToken cancellationToken = default,
        IEnumerable<NetworkInterface>? netInterfacesToSendRequestOn = null)
    {
        var qualifiedName = new DomainName(protocol.TrimEnd('.'));
        var serviceName = new DomainName(protocol.EndsWith(".local.") ? protocol[..^".local.".Length] : protocol.TrimEnd('.'));
        var hosts = new ConcurrentDictionary<string, IZeroconfHost>();

        using var mdns = new MulticastService(nics => netInterfacesToSendRequestOn?.ToList() ?? nics);
        using var discovery = new ServiceDiscovery(mdns);
        mdns.AnswerReceived += (_, e) =>
        {
            foreach (var host in ReadHosts(e.Message, qualifiedName, e.RemoteEndPoint.Address.ToString()))
            {
                if (hosts.TryAdd(host.Id, host))
                    callback?.Invoke(host);
            }
        };
        mdns.Start();

        for (var attempt = 0; attempt <= Math.Max(retries, 0) && hosts.IsEmpty; attempt++)
        {
            if (attempt > 0)
                await Task.Delay(retryDelayMilliseconds, cancellationToken);
            discovery.QueryServiceInstances(serviceName);
            await Task.Delay(scanTime > TimeSpan.Zero ? scanTime : TimeSpan.FromSeconds(2), cancellationToken);
        }
        mdns.Stop();
        return hosts.Values.ToList();
    }

    /// <summary>Builds a host for every SRV record of the service in one mDNS answer.</summary>
    private static IEnumerable<IZeroconfHost> ReadHosts(Message message, DomainName qualifiedName, string senderAddress)
    {
        var records = message.Answers.Concat(message.AdditionalRecords).ToList();
        foreach (var srv in records.OfType<SRVRecord>().Where(r => r.Name.IsSubdomainOf(qualifiedName)))
        {
            var properties = records.OfType<TXTRecord>()
                .Where(t => t.Name == srv.Name)
                .Select(t => (IReadOnlyDictionary<string, string>)t.Strings
                    .Select(s => s.Split('=', 2))
                    .GroupBy(kv => kv[0])
                    .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? g.Last()[1] : ""))
                .ToList();
            var address = records.OfType<ARecord>().FirstOrDefault(a => a.Name == srv.Target)?.Address.ToString() ?? senderAddress;
            var services = new Dictionary<string, IService> { [qualifiedName + "."] = new Service(properties) };
            yield return new ZeroconfHost(srv.Name.Labels[0], srv.Name.ToString(), address, services);
        }
    }
}
