/*
 * Finds Titan devices on the local network and exchanges commands with them. Commands are
 * comma-separated text frames from the Get*Cmd methods. Each frame is sent over TCP port 8080 as
 * AES-128-CBC ciphertext with a random IV in front, and the single reply is decrypted the same
 * way, with a plain UTF-8 fallback. The key is hashed from the device ID, IP and MAC, so both ends
 * have to use the same three values. Discovery runs three mDNS browsing loops at once, all writing
 * into one ConcurrentDictionary keyed by IP until a shared cancellation token fires. Only hosts
 * whose TXT properties give the expected manufacturer and an IP are kept.
 */
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using Titan_Core.Models.Dto;
using Zeroconf;

namespace Titan_Core.Repositories;

public static class TitanDiscoveryHelper
{
    /// <summary>
    /// The mDNS service type that every discovery strategy queries.
    /// </summary>
    private static readonly string SERVICE_TYPE = "_calrelor._tcp.local.";
    /// <summary>
    /// GetDiscoveredMeterInfo compares the advertised manufacturer with this value, ignoring case.
    /// Hosts with any other value are dropped.
    /// </summary>
    private static readonly string MANUFACTURER = "Cyvinia Limited";

    /// <summary>
    /// Get TitanGetConfig Command
    /// </summary>
    /// <param name="hwid"></param>
    /// <returns></returns>
    public static string GetTitanGetConfigCmd(string hwid)
    {
        // The frame starts with "*", ends with "#" and separates its fields with commas.
        // GetCurrentTitanConfiguration sends this frame and splits the reply on the same commas.
        return $"*,{hwid},GET,CNF,1234,#";
    }

    /// <summary>
    /// Get TitanGetDeviceInfo Command
    /// </summary>
    /// <param name="hwid"></param>
    /// <returns></returns>
    public static string GetTitanDeviceInfoCmd(string hwid)
    {
        return $"*,{hwid},GET,DEVICE_INFO,1234,#";
    }

    /// <summary>
    /// Get TitanSetConfig Command
    /// </summary>
    /// <param name="hwid"></param>
    /// <param name="serverIp"></param>
    /// <param name="port"></param>
    /// <param name="payloadTopic"></param>
    /// <returns></returns>
    public static string GetTitanSetConfigCmd(string hwid, string serverIp, int port, string payloadTopic)
    {
        return $"*,{hwid},SET,MQTT,mqtt://{serverIp},{port},0,0,{hwid},MQTT,{payloadTopic},TITAN/CONFIG,TITAN/DIAGNOSTIC,0,1234,#";
    }

    /// <summary>
    /// Scan TITAN devices
    /// </summary>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public static async Task<List<CalreLorDevice>> ScanForTitanDevicesAsync(int timeout = 10)
    {
        // Use aggressive scanning by default with user-provided timeout
        return await ScanNetworkAsync(timeout);
    }

    /// <summary>
    /// Scan network for CalreLor devices using Zeroconf/mDNS
    /// Implements 3 parallel strategies for maximum detection rate
    /// </summary>
    /// <param name="timeoutSeconds"></param>
    /// <returns></returns>
    private static async Task<List<CalreLorDevice>> ScanNetworkAsync(int timeoutSeconds = 10)
    {
        // When no usable interface is up, scanning is skipped and an empty list is returned
        // straight away.
        if (!CheckNetworkConnectivity())
        {
            Console.WriteLine("No active network connection found!");
            return new List<CalreLorDevice>();
        }

        var discoveredHosts = new ConcurrentDictionary<string, IZeroconfHost>();
        // One deadline for all three strategies. When it fires, every ResolveAsync and Task.Delay
        // holding the token stops. E.g. with timeoutSeconds 10, strategy 1 loops for 5 seconds,
        // strategy 3 for 10, and strategy 2 until this token fires.
        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
        
        // Launch 3 parallel discovery strategies
        var strategy1 = AggressiveMultiPassScan(discoveredHosts, timeoutSeconds / 2, cts.Token);
        var strategy2 = ContinuousBackgroundMonitoring(discoveredHosts, cts.Token);
        var strategy3 = BroadcastRefreshScan(discoveredHosts, timeoutSeconds, cts.Token);

        // Each strategy catches its own cancellation, so WhenAll normally finishes without
        // throwing. These catches are for anything else that escapes.
        try
        {
            // Wait for all strategies to complete
            await Task.WhenAll(strategy1, strategy2, strategy3);
        }
        catch (OperationCanceledException)
        {
            // Expected when timeout is reached
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Discovery error: {ex.Message}");
        }

        // Only hosts that were found are processed. Duplicates were already merged by IP in the
        // shared dictionary.
        if (!discoveredHosts.Any())
        {
            Console.WriteLine("No CalreLor devices found on the network");
            return new List<CalreLorDevice>();
        }

        // Process discovered devices
        return await ProcessDiscoveredDevices(discoveredHosts);
    }

    /// <summary>
    /// Get Current Configuration From Device (GET CNF)
    /// </summary>
    /// <param name="hwid"></param>
    /// <param name="ipAddress"></param>
    /// <param name="macAddress"></param>
    /// <returns>Tuple: (ServerIP, ServerPort, PayloadTopic)</returns>
    public static async Task<Tuple<string?, string?, string?>> GetCurrentTitanConfiguration(string hwid, string ipAddress, string macAddress)
    {
        // Gives (null, null, null) when there is no reply, the reply doesn't contain hwid, or it
        // has fewer than 11 comma fields. Otherwise it gives server, port and topic as strings,
        // with the port left unparsed.
        var getConfigCmd = GetTitanGetConfigCmd(hwid);
      
        // Send CMD
        string? response = await SendCMDToTitan(hwid, ipAddress, macAddress, getConfigCmd);

        if(response == null)
        {
            return new Tuple<string?, string?, string?>(null, null, null);
        }

        // Parse response
        Console.WriteLine($" Device response: {response}");

        if (response.Contains(hwid)) { 

            var parts = response.Split(',');
            
            if (parts.Length < 11)
            {
                return new Tuple<string?, string?, string?>(null, null, null);
            }
            
            // Strips the prefix that GetTitanSetConfigCmd puts before the server, leaving only the
            // host part.
            var serverIp = parts[4].Replace("mqtt://", "").Trim();
            var serverPort = parts[5].Trim();

            // Payload Topic: index 10
            var payloadTopic = parts[10].Trim();

            return new Tuple<string?, string?, string?>(serverIp, serverPort, payloadTopic);
        }
        
        return new Tuple<string?, string?, string?>(null, null, null);
    }

    /// <summary>
    /// Send CMD to Titan
    /// </summary>
    /// <param name="hwid"></param>
    /// <param name="ipAddress"></param>
    /// <param name="macAddress"></param>
    /// <param name="cmd"></param>
    /// <returns></returns>
    public static async Task<string?> SendCMDToTitan(string hwid, string ipAddress, string macAddress, string cmd)
    {
        // Any failure to connect, write or read is logged and gives null. Callers therefore see
        // null both when the device is unreachable and when it does not answer.
        try
        {
            using var client = new System.Net.Sockets.TcpClient();
            await client.ConnectAsync(ipAddress, 8080);

            using var stream = client.GetStream();
            // Encrypt CMD
            Console.WriteLine($"SENT (Plaintext): {cmd}");
            // The bytes written are a 16-byte IV followed by the ciphertext. DecryptResponse
            // expects replies in the same layout.
            var encryptedCmd = EncryptCMD(hwid, ipAddress, macAddress, cmd);
            var encryptedHex = string.Join(" ", encryptedCmd.Select(b => b.ToString("x2")));
            Console.WriteLine($"SENT (Encrypted Hex): {encryptedHex}");

            await stream.WriteAsync(encryptedCmd, 0, encryptedCmd.Length);
            await stream.FlushAsync();

            // Read response
            var buffer = new byte[4096];
            // Only one ReadAsync is made, so the reply is whatever that call returns, at most 4096
            // bytes.
            int bytesRead = 0;
            
            // Add timeout to prevent infinite blocking
            try
            {
                // The five-second limit covers only the read. Cancellation surfaces as
                // OperationCanceledException and gives null.
                using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, timeoutCts.Token);
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine($"Read timeout: No response from device within 5 seconds");
                return null;
            }
            
            // A read of 0 bytes means the connection closed without data, and null is returned.
            if (bytesRead > 0)
            {
                var receivedBytes = new byte[bytesRead];
                System.Buffer.BlockCopy(buffer, 0, receivedBytes, 0, bytesRead);

                // Log raw encrypted response
                var rawHex = string.Join(" ", receivedBytes.Select(b => b.ToString("x2")));
                Console.WriteLine($"RECV (Encrypted Hex): {rawHex}");

                // If decryption throws (data under 32 bytes, a key that doesn't match, bad
                // padding), the same bytes are returned as UTF-8 text instead. A device answering
                // in plain text therefore still produces a response.
                try
                {
                    // Try to decrypt
                    var decryptedResponse = DecryptResponse(hwid, ipAddress, macAddress, receivedBytes);
                    Console.WriteLine($"RECV (Plaintext): {decryptedResponse}");

                    return decryptedResponse;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Decryption failed: {ex.Message}");
                    // Try as plain text
                    var plainText = System.Text.Encoding.UTF8.GetString(receivedBytes);
                    Console.WriteLine($"RECV (Raw): {plainText}");
                    return plainText;
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Command error: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Decrypt Titan encrypted response
    /// </summary>
    /// <param name="hwid"></param>
    /// <param name="ipAddress"></param>
    /// <param name="macAddress"></param>
    /// <param name="encryptedData"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    private static string DecryptResponse(string hwid, string ipAddress, string macAddress, byte[] encryptedData)
    {
        // Try AES-128-CBC decryption
        if (encryptedData.Length < 32) // At least 16 bytes IV + 16 bytes data
            throw new ArgumentException("Encrypted data too short");
        
        // Reads the layout EncryptCMD produces: the first 16 bytes are the IV and the rest is
        // ciphertext. The 32-byte minimum is one IV plus one AES block. E.g. 48 received bytes
        // give a 16-byte IV and 32 bytes of ciphertext.
        var key = GenerateAES128Key(hwid, ipAddress, macAddress);
        var iv = new byte[16];
        Buffer.BlockCopy(encryptedData, 0, iv, 0, 16);
        var data = new byte[encryptedData.Length - 16];
        Buffer.BlockCopy(encryptedData, 16, data, 0, data.Length);
        
        using (var aes = System.Security.Cryptography.Aes.Create())
        {
            aes.KeySize = 128; // AES-128-CBC
            aes.Key = key;
            aes.IV = iv;
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            using (var decryptor = aes.CreateDecryptor())
            {
                // Throws CryptographicException when the key or the padding doesn't match.
                // SendCMDToTitan catches it and falls back to plain text.
                var decryptedBytes = decryptor.TransformFinalBlock(data, 0, data.Length);
                return System.Text.Encoding.UTF8.GetString(decryptedBytes);
            }
        }
    }

    /// <summary>
    /// Encrypt CMD to Titan
    /// </summary>
    /// <param name="hwid"></param>
    /// <param name="ipAddress"></param>
    /// <param name="macAddress"></param>
    /// <param name="cmd"></param>
    /// <returns></returns>
    private static byte[] EncryptCMD(string hwid, string ipAddress, string macAddress, string cmd)
    {
        var key = GenerateAES128Key(hwid, ipAddress, macAddress);
        // A fresh random IV on every call means the same command encrypts to different bytes each
        // time. The receiver needs the IV, so it is sent in front.
        var iv = new byte[16];

        using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
        {
            rng.GetBytes(iv);
        }

        byte[] encryptedBytes;
        using (var aes = System.Security.Cryptography.Aes.Create())
        {
            aes.KeySize = 128;
            aes.Key = key;
            aes.IV = iv;
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            using (var encryptor = aes.CreateEncryptor())
            {
                var plainBytes = System.Text.Encoding.UTF8.GetBytes(cmd);
                // PKCS7 always adds 1 to 16 bytes. A 30-byte command becomes 32 bytes of
                // ciphertext and a 32-byte command becomes 48; the 16-byte IV is then put in
                // front.
                encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
            }
        }

        // Combine IV and encrypted data
        var result = new byte[iv.Length + encryptedBytes.Length];
        Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
        Buffer.BlockCopy(encryptedBytes, 0, result, iv.Length, encryptedBytes.Length);

        return result;
    }
    
    /// <summary>
    /// Generate AES-128 key from Device ID, IP, and MAC address
    /// Matches CalreLor encryption protocol
    /// </summary>
    /// <param name="deviceId"></param>
    /// <param name="ipAddress"></param>
    /// <param name="macAddress"></param>
    /// <returns></returns>
    private static byte[] GenerateAES128Key(string deviceId, string ipAddress, string macAddress)
    {
        // The key material is 16 bytes: 0–3 device ID, 4–7 IPv4, 8–13 MAC, and 14–15 never
        // written. A part that fails to parse is left unwritten and only logged, so bad input
        // gives a different key rather than an error.
        var keyData = new byte[16];
        int offset = 0;

        // 1. Device ID (first 4 bytes, little-endian)
        try
        {
            // deviceId must be a decimal number that fits a uint. E.g. "258" (0x102) gives bytes
            // 02 01 00 00. On big-endian hosts the reversal keeps that little-endian order.
            var deviceIdBytes = BitConverter.GetBytes(uint.Parse(deviceId) & 0xFFFFFFFF);
            if (BitConverter.IsLittleEndian)
            {
                // Keep as little-endian
            }
            else
            {
                Array.Reverse(deviceIdBytes);
            }
            Buffer.BlockCopy(deviceIdBytes, 0, keyData, offset, 4);
        }
        catch (Exception)
        {
            // If device ID parsing fails, use default
            Console.WriteLine($"Invalid Device ID '{deviceId}', using default");
        }
        offset += 4;

        // 2. IP address (next 4 bytes, network byte order - big-endian)
        try
        {
            var ipBytes = System.Net.IPAddress.Parse(ipAddress).GetAddressBytes();
            // An IPv6 address parses to 16 bytes and is skipped, leaving bytes 4–7 unwritten.
            if (ipBytes.Length == 4)
            {
                Buffer.BlockCopy(ipBytes, 0, keyData, offset, 4);
            }
        }
        catch (Exception)
        {
            Console.WriteLine($"Invalid IP address '{ipAddress}', using default");
        }
        offset += 4;

        // 3. MAC address (next 6 bytes, original byte order from device)
        try
        {
            // Remove any colons or dashes from MAC address
            var cleanMac = macAddress.Replace(":", "").Replace("-", "");
            // Accepts colon-separated, dash-separated or bare hex. Anything that isn't exactly 12
            // characters after stripping leaves bytes 8–13 unwritten, and a non-hex pair throws
            // into the catch.
            if (cleanMac.Length == 12)
            {
                var macBytes = new byte[6];
                for (int i = 0; i < 6; i++)
                {
                    macBytes[i] = Convert.ToByte(cleanMac.Substring(i * 2, 2), 16);
                }
                Buffer.BlockCopy(macBytes, 0, keyData, offset, 6);
            }
        }
        catch (Exception)
        {
            Console.WriteLine($"Invalid MAC address '{macAddress}', using default");
        }
        offset += 6;

        // 4. SHA256 hash of the concatenated key data, take first 16 bytes
        byte[] hash;
        using (var sha256 = System.Security.Cryptography.SHA256.Create())
        {
            // The hash covers all 16 bytes, including the two trailing ones that are never
            // written.
            hash = sha256.ComputeHash(keyData);
        }

        // Take first 16 bytes for AES-128
        var aesKey = new byte[16];
        // The first half of the 32-byte SHA-256 digest becomes the AES-128 key. Only its first 4
        // bytes are logged below.
        Buffer.BlockCopy(hash, 0, aesKey, 0, 16);

        // Log key generation info
        var keyHex = string.Join(" ", aesKey.Take(4).Select(b => b.ToString("X2")));
        Console.WriteLine($"Generated AES-128 key from Device ID: {deviceId}, IP: {ipAddress}, MAC: {macAddress}");
        Console.WriteLine($"AES-128 key (first 4 bytes): {keyHex}");

        return aesKey;
    }

    #region 3-Strategy Discovery Methods

    /// <summary>
    /// Strategy 1: Aggressive cyclic scanning with multiple passes
    /// Combines different scan times, retries, and delays
    /// </summary>
    private static async Task AggressiveMultiPassScan(
        ConcurrentDictionary<string, IZeroconfHost> discoveredHosts,
        int durationSeconds,
        CancellationToken cancellationToken)
    {
        // A pass runs all three configurations in order. The deadline is checked only between
        // passes, so a pass can run past durationSeconds until the shared token cancels it. One
        // pass's scan times add up to 12 seconds, so with durationSeconds 5 the loop normally ends
        // after its first pass.
        try
        {
            // Different scan configurations for maximum coverage
            var scanConfigs = new[]
            {
                // Pass configuration: (scanTimeSeconds, retries, retryDelay)
                (3, 5, 300),  // Fast scan with many retries
                (4, 4, 500),  // Medium scan with moderate retries
                (5, 3, 800),  // Slow scan with fewer retries but thorough
            };

            int passNumber = 1;
            var endTime = DateTime.Now.AddSeconds(durationSeconds);

            while (DateTime.Now < endTime && !cancellationToken.IsCancellationRequested)
            {
                foreach (var (scanTimeSeconds, retries, delay) in scanConfigs)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    try
                    {
                        // The arguments are service type, scan time, retry count, delay in
                        // milliseconds between retries, a callback for each host as it is found,
                        // the token, and null for the network interfaces.
                        var results = await ZeroconfResolver.ResolveAsync(
                            SERVICE_TYPE,
                            TimeSpan.FromSeconds(scanTimeSeconds),
                            retries,
                            delay,
                            host =>
                            {
                                // Keyed by IP: the first host record seen for an address is kept,
                                // whichever strategy saw it, and the "Found" line prints only once
                                // per new address.
                                if (discoveredHosts.TryAdd(host.IPAddress, host))
                                {
                                    Console.WriteLine($"  [S1-Pass{passNumber}] → Found: {host.DisplayName} ({host.IPAddress})");
                                }
                            },
                            cancellationToken,
                            null);

                        // Add any missed devices
                        foreach (var host in results)
                        {
                            // The result list repeats hosts the callback already added, and TryAdd
                            // makes those no-ops.
                            discoveredHosts.TryAdd(host.IPAddress, host);
                        }

                        await Task.Delay(500, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown so that the outer catch ends the whole strategy instead of the
                        // loop moving on to the next configuration.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other error skips only this configuration, and the pass continues
                        // with the next one.
                        Console.WriteLine($"  [S1] Warning in pass {passNumber}: {ex.Message}");
                    }
                }

                passNumber++;
            }
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine("[Strategy 1] Scanning stopped");
        }
    }

    /// <summary>
    /// Strategy 2: Continuous background monitoring
    /// Maintains long-running connection for real-time device updates
    /// </summary>
    private static async Task ContinuousBackgroundMonitoring(
        ConcurrentDictionary<string, IZeroconfHost> discoveredHosts,
        CancellationToken cancellationToken)
    {
        try
        {
            int discoveryCount = 0;
            
            // Has no time limit of its own; only cancellation of the shared token ends it.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Keep monitoring for 2-second cycles
                    await ZeroconfResolver.ResolveAsync(
                        SERVICE_TYPE,
                        TimeSpan.FromSeconds(2),
                        6,
                        400,
                        host =>
                        {
                            if (discoveredHosts.TryAdd(host.IPAddress, host))
                            {
                                discoveryCount++;
                                Console.WriteLine($"  [S2-Monitor] → Found: {host.DisplayName} ({host.IPAddress})");
                            }
                        },
                        cancellationToken,
                        null);

                    // Short 2-second scans with an 800 ms gap keep querying for the whole timeout.
                    // After an error the pause is 1 second instead.
                    await Task.Delay(800, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"  [S2] Monitoring error: {ex.Message}");
                    await Task.Delay(1000, cancellationToken);
                }
            }
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine("[Strategy 2] Monitoring stopped");
        }
    }

    /// <summary>
    /// Strategy 3: Broadcast refresh scan
    /// Periodically sends broadcast requests to catch late-responding devices
    /// </summary>
    private static async Task BroadcastRefreshScan(
        ConcurrentDictionary<string, IZeroconfHost> discoveredHosts,
        int durationSeconds,
        CancellationToken cancellationToken)
    {
        try
        {
            // Uses the same deadline pattern as strategy 1 but with the full timeout. The 3-second
            // wait comes before every scan, including the first.
            var endTime = DateTime.Now.AddSeconds(durationSeconds);
            int refreshCount = 0;

            while (DateTime.Now < endTime && !cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(3000, cancellationToken); // Wait 3 seconds before refresh

                try
                {
                    refreshCount++;

                    // Send refresh broadcast with medium aggression
                    var results = await ZeroconfResolver.ResolveAsync(
                        SERVICE_TYPE,
                        TimeSpan.FromSeconds(4),
                        5,
                        600,
                        host =>
                        {
                            if (discoveredHosts.TryAdd(host.IPAddress, host))
                            {
                                Console.WriteLine($"  [S3-Refresh{refreshCount}] → Found: {host.DisplayName} ({host.IPAddress})");
                            }
                        },
                        cancellationToken,
                        null);

                    foreach (var host in results)
                    {
                        discoveredHosts.TryAdd(host.IPAddress, host);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation leaves the loop through the outer catch. Other errors skip only
                    // this refresh.
                    throw;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"  [S3] Refresh error: {ex.Message}");
                }
            }
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine("[Strategy 3] Refresh scan stopped");
        }
    }

    /// <summary>
    /// Process discovered devices and return list of CalreLor devices
    /// </summary>
    private static async Task<List<CalreLorDevice>> ProcessDiscoveredDevices(ConcurrentDictionary<string, IZeroconfHost> discoveredHosts)
    {
        var discoveredDevices = new List<CalreLorDevice>();

        foreach (var kvp in discoveredHosts.OrderBy(x => x.Key))
        {
            var device = kvp.Value;

            // Retry parsing with increasing delay
            CalreLorDevice? titanDevice = null;
            int maxRetries = 5;
            
            // Up to five parses of the same host record, with 200, 400, 600 and 800 ms waits
            // between attempts. A host that never qualifies costs 2 seconds in total.
            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                titanDevice = GetDiscoveredMeterInfo(device);
                
                if (titanDevice != null)
                {
                    break;
                }
                
                // Wait before retry (200ms, 400ms, 600ms, 800ms)
                if (attempt < maxRetries)
                {
                    await Task.Delay(attempt * 200);
                }
            }

            // Hosts that fail every attempt are logged and left out of the result.
            if (titanDevice == null)
            {
                Console.WriteLine($" Skipped: {device.DisplayName} (not a valid CalreLor device)");
            }
            else
            {
                discoveredDevices.Add(titanDevice);
            }
        }

        return discoveredDevices;
    }

    /// <summary>
    /// Parse discovered mDNS device and extract CalreLor information
    /// </summary>
    private static CalreLorDevice? GetDiscoveredMeterInfo(IZeroconfHost device)
    {
        try
        {
            // IpAddress starts as the address mDNS resolved, and an "ip" TXT property can replace
            // it below.
            var discoveredDevice = new CalreLorDevice
            {
                Name = device.DisplayName,
                Hostname = device.Id,
                IpAddress = device.IPAddress
            };

            if (device.Services != null && device.Services.Any())
            {
                foreach (var serviceEntry in device.Services)
                {
                    var service = serviceEntry.Value;

                    if (service.Properties != null && service.Properties.Any())
                    {
                        foreach (var properties in service.Properties)
                        {
                            foreach (var prop in properties)
                            {
                                // Keys are lowercased so they match case-insensitively, and null
                                // values become "". When several services or property sets carry
                                // the same key, the last one read wins.
                                var key = prop.Key?.ToLowerInvariant() ?? "";
                                var value = prop.Value ?? "";

                                switch (key)
                                {
                                    case "ip":
                                        // A blank "ip" value never overwrites the resolved
                                        // address.
                                        if (!string.IsNullOrWhiteSpace(value))
                                            discoveredDevice.IpAddress = value;
                                        break;
                                    case "mac":
                                        discoveredDevice.MacAddress = value;
                                        break;
                                    case "fw_version":
                                    case "firmware":
                                    case "version":
                                        discoveredDevice.FirmwareVersion = value;
                                        break;
                                    case "id":
                                    case "deviceid":
                                    case "device_id":
                                        discoveredDevice.DeviceId = value;
                                        break;
                                    case "model":
                                        discoveredDevice.Model = value;
                                        break;
                                    case "mfr":
                                    case "manufacturer":
                                        discoveredDevice.Manufacturer = value;
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // Only return if it's a valid CalreLor device
            if (string.IsNullOrEmpty(discoveredDevice.Manufacturer) ||
                !discoveredDevice.Manufacturer.Equals(MANUFACTURER, StringComparison.OrdinalIgnoreCase))
            {
                // A host with no manufacturer property, or with a different one, is treated as
                // foreign.
                return null;
            }

            // Ensure IP address is valid
            if (string.IsNullOrEmpty(discoveredDevice.IpAddress))
            {
                return null;
            }

            return discoveredDevice;
        }
        catch (Exception ex)
        {
            // Any exception while reading the record counts as "not a device", which makes the
            // caller retry.
            Console.WriteLine($"Error parsing device: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Returns false only when the OS reports no network or no suitable interface is up. It also
    /// prints each such interface's first IPv4 address.
    /// </summary>
    private static bool CheckNetworkConnectivity()
    {
        try
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }

            // Loopback and tunnel interfaces don't count, and neither do interfaces that are down.
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
                           ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                           ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .ToList();

            if (!networkInterfaces.Any())
            {
                return false;
            }

            // This loop only logs addresses. An interface without IPv4 still counts toward the
            // true result.
            foreach (var ni in networkInterfaces)
            {
                var ipProperties = ni.GetIPProperties();
                var ipv4Address = ipProperties.UnicastAddresses
                    .FirstOrDefault(ip => ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

                if (ipv4Address != null)
                {
                    Console.WriteLine($"  • {ni.Name}: {ipv4Address.Address}");
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Network check error: {ex.Message}");
            // A failed check counts as connected, so the scan still runs.
            return true;
        }
    }

    #endregion
}
