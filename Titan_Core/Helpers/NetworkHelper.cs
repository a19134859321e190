using System.Net.NetworkInformation;

namespace Titan_Core.Helpers
{
    public static class NetworkHelper
    {
        public static string GetStaticIPv4Address()
        {
            // Get all network interfaces on the machine
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                // Skip interfaces that are not up or are of type Tunnel (VPN) or Loopback
                if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    continue;

                // Get the IP properties of the interface
                IPInterfaceProperties ipProperties = networkInterface.GetIPProperties();

                // Check if the interface has an IPv4 address
                foreach (UnicastIPAddressInformation address in ipProperties.UnicastAddresses)
                {
                    // Ensure the address is IPv4 and not DHCP-based (static IP); the origin can
                    // only be read on Windows, so elsewhere any IPv4 address of an up interface counts
                    if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                        (!OperatingSystem.IsWindows() || address.PrefixOrigin == PrefixOrigin.Manual &&
                        address.SuffixOrigin == SuffixOrigin.Manual))
                    {
                        return address.Address?.ToString();
                    }
                }
            }
            // If no static IP is found, return null
            return null;
        }

        public static bool HasStaticIPv4Address()
        {
            return GetStaticIPv4Address() != null;
        }
    }
}
