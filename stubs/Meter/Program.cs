// Stand-in for one energy meter on the plant network (run it inside stubs/plant-lan.sh). It
// advertises _calrelor._tcp over mDNS, answers the program's AES-128-CBC framed commands on TCP
// 8080 (GET DEVICE_INFO, GET CNF, SET MQTT) and publishes a reading every few seconds to the
// broker and topic it was given. Everything it answers comes from its options and its state.
// Options: --hwid --mac --sku (identifier) --sku-id (number) --ip --interval (seconds)
//          --broker host[:port] (publish at once, without pairing) --malformed (send one bad payload first)
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Makaretu.Dns;
using MQTTnet;

var options = new Dictionary<string, string>();
for (var i = 0; i < args.Length; i++)
{
    if (!args[i].StartsWith("--")) continue;
    options[args[i][2..]] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "true";
}
string Option(string name, string fallback) => options.TryGetValue(name, out var value) ? value : fallback;

var hwid = Option("hwid", "1001");
var mac = Option("mac", "02:00:0a:63:00:02");
var skuIdentifier = Option("sku", "TITAN_313");
var skuId = Option("sku-id", "5");
var ip = Option("ip", "10.99.0.2");
var interval = TimeSpan.FromSeconds(double.Parse(Option("interval", "5")));
var meter = new MeterState();
if (options.TryGetValue("broker", out var broker))
{
    var parts = broker.Split(':');
    meter.Configure(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 1883, "TITAN/PAYLOAD");
}

// mDNS advert, on the meter's own interface
var mdns = new MulticastService(nics => nics.Where(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.ToString() == ip)));
var discovery = new ServiceDiscovery(mdns);
var profile = new ServiceProfile($"titan-{hwid}", "_calrelor._tcp", 8080, [IPAddress.Parse(ip)]);
profile.AddProperty("id", hwid);
profile.AddProperty("mac", mac);
profile.AddProperty("ip", ip);
profile.AddProperty("fw_version", "1.0.0");
profile.AddProperty("model", skuIdentifier);
profile.AddProperty("mfr", "Cyvinia Limited");
mdns.Start();
discovery.Advertise(profile);
Console.WriteLine($"Meter {hwid} ({skuIdentifier}) at {ip}, MAC {mac}");

_ = Task.Run(ServeCommands);
await Publish(options.ContainsKey("malformed"));

async Task ServeCommands()
{
    var key = MeterKey(hwid, ip, mac);
    var listener = new TcpListener(IPAddress.Parse(ip), 8080);
    listener.Start();
    while (true)
    {
        using var client = await listener.AcceptTcpClientAsync();
        try
        {
            var stream = client.GetStream();
            var buffer = new byte[4096];
            var read = await stream.ReadAsync(buffer);
            var command = Decrypt(key, buffer[..read]);
            Console.WriteLine($"Command: {command}");
            var reply = Answer(command.Split(','));
            Console.WriteLine($"Reply: {reply}");
            await stream.WriteAsync(Encrypt(key, reply));
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Command failed: {ex.Message}");
        }
    }
}

string Answer(string[] f)
{
    if (f.Length < 4 || f[1] != hwid) return $"*,{hwid},ERROR,#";
    switch ($"{f[2]} {f[3]}")
    {
        case "GET DEVICE_INFO":
            return $"*,{hwid},DEVICE_INFO,{skuId},1.0.0,{mac},#";
        case "GET CNF":
            var (server, port, topic) = meter.Settings;
            return $"*,{hwid},CNF,MQTT,mqtt://{server},{port},0,0,{hwid},MQTT,{topic},TITAN/CONFIG,TITAN/DIAGNOSTIC,0,#";
        case "SET MQTT" when f.Length > 10:
            meter.Configure(f[4].Replace("mqtt://", ""), int.Parse(f[5]), f[10]);
            return $"{hwid},MQTT,OK";
        default:
            return $"*,{hwid},ERROR,#";
    }
}

async Task Publish(bool sendMalformed)
{
    using var client = new MqttClientFactory().CreateMqttClient();
    var connectedTo = (Server: "", Port: 0);
    var random = new Random();
    double kwh = 1000, kvah = 1100, maxDemand = 0, seconds = 0;
    uint counter = 0, diCounter = 0;
    while (true)
    {
        var (server, port, topic) = meter.Settings;
        try
        {
            if (server != "" && (!client.IsConnected || connectedTo != (server, port)))
            {
                if (client.IsConnected) await client.DisconnectAsync();
                await client.ConnectAsync(new MqttClientOptionsBuilder().WithClientId($"meter-{hwid}").WithTcpServer(server, port).Build());
                connectedTo = (server, port);
            }
            if (client.IsConnected && sendMalformed)
            {
                await client.PublishStringAsync(topic, $"{{\"HWID\":\"{hwid}\",\"Energy_KWHtot\":");
                sendMalformed = false;
            }
            if (client.IsConnected)
            {
                kwh += 0.5 + random.NextDouble();
                kvah += 0.6 + random.NextDouble();
                seconds += interval.TotalSeconds;
                var voltage = 400 + random.NextDouble() * 10;
                var current = 10 + random.NextDouble() * 5;
                var pf = Math.Round(0.85 + random.NextDouble() * 0.1, 3);
                var demand = Math.Round(voltage * current * Math.Sqrt(3) * pf / 1000, 3);
                maxDemand = Math.Max(maxDemand, demand);
                var di1 = random.Next(2);
                diCounter += (uint)di1;
                var reading = new Dictionary<string, object>
                {
                    ["HWID"] = hwid, ["Device_SKU"] = skuIdentifier, ["WiFi_mac"] = mac, ["IsLiveData"] = true,
                    ["RTCDate"] = DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss"), ["Frequency"] = Math.Round(49.9 + random.NextDouble() * 0.2, 2),
                    ["Voltage_VR"] = voltage / Math.Sqrt(3), ["Voltage_VY"] = voltage / Math.Sqrt(3), ["Voltage_VB"] = voltage / Math.Sqrt(3),
                    ["Voltage_Vphase_neutral"] = voltage / Math.Sqrt(3), ["Voltage_Vphase_phase"] = voltage,
                    ["Current_IR"] = current, ["Current_IY"] = current, ["Current_IB"] = current, ["Current_I_average"] = current,
                    ["Power_Ptot"] = demand * 1000, ["Power_Stot"] = voltage * current * Math.Sqrt(3), ["PF_PFsystem"] = pf,
                    ["RecordedMaxDemand"] = maxDemand, ["Energy_KWHtot"] = Math.Round(kwh, 3), ["Energy_KVAHtot"] = Math.Round(kvah, 3),
                    ["AnalogIP_1"] = new { value = random.Next(4, 21), tag = "AI1" }, ["AnalogIP_2"] = new { value = random.Next(4, 21), tag = "AI2" },
                    ["DI_1"] = di1, ["DI_2"] = 0, ["DO_1"] = di1, ["DO_2"] = 0, ["DI_Counter"] = diCounter,
                    ["HRM1_V"] = seconds, ["HRM2_I"] = seconds, ["HRM3_DI"] = diCounter * interval.TotalSeconds, ["payload_counter"] = ++counter
                };
                await client.PublishStringAsync(topic, JsonSerializer.Serialize(reading));
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Publish failed: {ex.Message}");
        }
        await Task.Delay(interval);
    }
}

// The key the program derives: HWID (4 bytes, little-endian), IPv4 (4), MAC (6), SHA-256, first 16 bytes.
static byte[] MeterKey(string hwid, string ip, string mac)
{
    var data = new byte[16];
    BitConverter.GetBytes(uint.Parse(hwid)).CopyTo(data, 0);
    IPAddress.Parse(ip).GetAddressBytes().CopyTo(data, 4);
    Convert.FromHexString(mac.Replace(":", "").Replace("-", "")).CopyTo(data, 8);
    return SHA256.HashData(data)[..16];
}

static string Decrypt(byte[] key, byte[] frame)
{
    using var aes = Aes.Create();
    aes.Key = key;
    return Encoding.UTF8.GetString(aes.DecryptCbc(frame[16..], frame[..16]));
}

static byte[] Encrypt(byte[] key, string text)
{
    using var aes = Aes.Create();
    aes.Key = key;
    var iv = RandomNumberGenerator.GetBytes(16);
    return [.. iv, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv)];
}

class MeterState
{
    private (string Server, int Port, string Topic) _settings = ("", 0, "");

    public (string Server, int Port, string Topic) Settings { get { lock (this) return _settings; } }

    public void Configure(string server, int port, string topic) { lock (this) _settings = (server, port, topic); }
}
