/*
 * Runs a StandInCharger on a loopback port and lets it answer from JSON files in its own temp
 * folder. The constructor writes the version, vitals, lifetime and wifi_status files before it
 * starts the charger, and write can replace any of them while tests poll. Disposing the object
 * stops the charger.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// A stand-in charger from stubs/ on a free 127.0.0.1 port, serving JSON files of its own.
sealed class StandIn : IDisposable
{
    /// <summary>
    /// This is the default vitals reply, so a new instance reports a connected vehicle that is
    /// charging.
    /// </summary>
    public const string Charging = "{\"evse_state\": 10, \"vehicle_connected\": true, \"contactor_closed\": true, \"grid_v\": 240, \"vehicle_current_a\": 32, \"voltageC_v\": 0}";
    public readonly string folder = Directory.CreateTempSubdirectory().FullName;
    public readonly int port = freePort();
    private readonly StandInCharger charger;

    public StandIn(string serial, string vitals = Charging)
    {
        write("version", "{\"serial_number\": \"" + serial + "\", \"firmware_version\": \"24.28.3\"}");
        write("vitals", vitals);
        write("lifetime", "{\"energy_wh\": 1500000, \"charge_starts\": 12}");
        write("wifi_status", "{\"wifi_rssi\": -58, \"wifi_ssid\": \"R2FyYWdl\"}");
        charger = new StandInCharger(port, folder);
    }

    public string address => "127.0.0.1:" + port;

    // Written beside and moved in, so a poll never reads half a file.
    public void write(string name, string json)
    {
        File.WriteAllText(Path.Combine(folder, "next"), json);
        File.Move(Path.Combine(folder, "next"), Path.Combine(folder, name + ".json"), true);
    }

    public void Dispose() => charger.Dispose();

    /// <summary>
    /// Binding to port 0 makes the OS pick an unused loopback port, which is read back and then
    /// released for the charger to bind.
    /// </summary>
    public static int freePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
