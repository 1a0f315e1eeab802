/*
 * Holds the last-known readings of one wall charger and turns them into the appliance fields that
 * the base class publishes. Poll results arrive through the apply methods and setReachable, which
 * only update private backing fields under sync. derive must be called afterwards to copy them
 * into availability, stage, status, status text and details. applyVitals also compares the new
 * state with the previous one, returns at most one alert name per call, and records it as the last
 * alert. The static helpers at the end turn loose JSON tokens into nullable numbers, flags and
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices;

public class TeslaWallConnectorCharger : SOLNOTECApplianceDevice
{
    /// <summary>
    /// These three strings match the alert names registered in the constructor, and they are the
    /// only non-null values applyVitals returns.
    /// </summary>
    public const string cPluggedIn = "Plugged In";

    public const string cUnplugged = "Unplugged";

    public const string cFault = "Fault";

    /// <summary>
    /// Guards the backing fields below. derive and the apply methods hold it while reading or
    /// writing, so derive does not see an update that is only half applied.
    /// </summary>
    internal readonly object sync = new object();

    private bool reachable;

    private int? state;

    private bool pluggedIn;

    private bool contactorClosed;

    private double? power;

    private double? current;

    private double? voltage;

    private double? frequency;

    private double? handleTemp;

    private double? sessionEnergy;

    private long? sessionTime;

    private double? lifetimeEnergy;

    private long? starts;

    private int? rssi;

    private string ssid = string.Empty;

    private string part = string.Empty;

    private List<string> faults = new List<string>();

    /// <summary>
    /// Stays false until the first applyVitals call, so that call only records a baseline and
    /// raises no alert.
    /// </summary>
    private bool primed;

    public bool isReachable => reachable;

    public int? evseState => state;

    public bool isPluggedIn => pluggedIn;

    public bool isContactorClosed => contactorClosed;

    public double? powerW => power;

    public double? amps => current;

    public double? volts => voltage;

    public double? hertz => frequency;

    public double? handleC => handleTemp;

    public double? sessionWh => sessionEnergy;

    public long? sessionSeconds => sessionTime;

    public double? lifetimeWh => lifetimeEnergy;

    public long? chargeStarts => starts;

    public int? wifiRssi => rssi;

    public string wifiSsid => ssid;

    public string partNumber => part;

    public List<string> unitAlerts => faults;

    public TeslaWallConnectorCharger(string serial, string host)
    {
        base.ID = serial;
        base.Address = host;
        base.SerialNumber = serial;
        base.Name = "Tesla Wall Connector " + serial;
        base.Manufacturer = "Tesla";
        base.Model = "Wall Connector Gen 3";
        applianceType = "Dedicated EV Charger";
        isAvailable = false;
        hasStage = true;
        canControl = false;
        canStart = false;
        canStop = false;
        alerts = new List<string>
        {
            cPluggedIn,
            cUnplugged,
            cFault
        };
        // Runs while reachable is still false, so a new charger starts out offline with an empty
        // stage.
        derive();
    }

    /// <summary>
    /// Only stores the flag. The published availability and status change on the next derive call.
    /// </summary>
    internal void setReachable(bool value)
    {
        onConsole?.Invoke($"wallConnector[{base.ID}]: received reachable={value}");
        lock (sync)
        {
            reachable = value;
        }
    }

    internal void setAddress(string value)
    {
        onConsole?.Invoke("wallConnector[" + base.ID + "]: address=" + value);
        lock (sync)
        {
            base.Address = value;
        }
    }

    internal void applyVersion(JObject data)
    {
        onConsole?.Invoke("wallConnector[" + base.ID + "]: applying version.");
        if (data == null)
        {
            return;
        }
        lock (sync)
        {
            // Each value is kept only when its token is a non-empty value, so a missing field
            // leaves the earlier firmware or part number in place.
            string firmware = text(data["firmware_version"]);
            string partNo = text(data["part_number"]);
            if (firmware != null)
            {
                base.FirmwareVersion = firmware;
            }
            if (partNo != null)
            {
                part = partNo;
            }
        }
    }

    internal string applyVitals(JObject data)
    {
        onConsole?.Invoke("wallConnector[" + base.ID + "]: applying vitals.");
        if (data == null)
        {
            return null;
        }
        // Tokens are parsed outside the lock. whole and flag return null for absent or unusable
        // fields, and below that means the old state is kept.
        int? newState = whole(data["evse_state"]);
        bool? newPluggedIn = flag(data["vehicle_connected"]);
        bool? newContactor = flag(data["contactor_closed"]);
        double? newVolts = num(data["grid_v"]);
        double? newAmps = num(data["vehicle_current_a"]);
        double? phaseVoltsA = num(data["voltageA_v"]);
        double? phaseVoltsB = num(data["voltageB_v"]);
        double? phaseVoltsC = num(data["voltageC_v"]);
        double? phaseAmpsA = num(data["currentA_a"]);
        double? phaseAmpsB = num(data["currentB_a"]);
        double? phaseAmpsC = num(data["currentC_a"]);
        double? watts = null;
        // The three-term sum is used only when the third voltage-side value exceeds 50 and all six
        // values are present. Otherwise the code falls back to the single product, e.g. 240 × 32 =
        // 7680 W, and watts stays null when either factor is missing.
        if (phaseVoltsC.HasValue && phaseVoltsC.Value > 50.0 && phaseVoltsA.HasValue && phaseVoltsB.HasValue && phaseAmpsA.HasValue && phaseAmpsB.HasValue && phaseAmpsC.HasValue)
        {
            watts = phaseVoltsA.Value * phaseAmpsA.Value + phaseVoltsB.Value * phaseAmpsB.Value + phaseVoltsC.Value * phaseAmpsC.Value;
        }
        else if (newVolts.HasValue && newAmps.HasValue)
        {
            watts = newVolts.Value * newAmps.Value;
        }
        List<string> list = new List<string>();
        // A missing or non-array field yields an empty list, which still replaces the previous
        // faults. Array items that are not non-empty values are skipped.
        if (data["current_alerts"] is JArray jArray)
        {
            foreach (JToken item in jArray)
            {
                string fault = text(item);
                if (fault != null)
                {
                    list.Add(fault);
                }
            }
        }
        bool wasPluggedIn;
        bool wasFault;
        string result;
        lock (sync)
        {
            // The previous plug and fault states are captured before they are overwritten, so the
            // edge checks below can compare old with new. 7 is the state that resolveStatusText
            // shows as Fault.
            wasPluggedIn = isPluggedIn;
            wasFault = evseState.GetValueOrDefault() == 7;
            if (newState.HasValue)
            {
                state = newState;
            }
            if (newPluggedIn.HasValue)
            {
                pluggedIn = newPluggedIn.Value;
            }
            if (newContactor.HasValue)
            {
                contactorClosed = newContactor.Value;
            }
            // Negative products are clamped to 0. Unlike the state and the two flags, these
            // readings are overwritten with null when their fields are missing.
            power = watts.HasValue ? Math.Max(0.0, watts.Value) : null;
            current = newAmps;
            voltage = newVolts;
            frequency = num(data["grid_hz"]);
            handleTemp = num(data["handle_temp_c"]);
            sessionEnergy = num(data["session_energy_wh"]);
            double? seconds = num(data["session_s"]);
            // The cast truncates fractional seconds toward zero, e.g. 5400.9 becomes 5400.
            sessionTime = seconds.HasValue ? (long)seconds.Value : null;
            faults = list;
            result = null;
            // Only one alert is reported per call, in the priority order fault, plugged in,
            // unplugged, so a fault that arrives together with a plug-in reports only Fault. A
            // state that stays at 7 raises Fault again only after it has left 7.
            if (primed)
            {
                if (evseState.GetValueOrDefault() == 7 && !wasFault)
                {
                    result = cFault;
                }
                else if (isPluggedIn && !wasPluggedIn)
                {
                    result = cPluggedIn;
                }
                else if (!isPluggedIn && wasPluggedIn)
                {
                    result = cUnplugged;
                }
            }
            primed = true;
            if (result != null)
            {
                // The alert is stored on the base class here and also returned to the caller.
                lastAlert = result;
                lastAlertTime = DateTime.Now;
            }
        }
        return result;
    }

    internal void applyLifetime(JObject data)
    {
        onConsole?.Invoke("wallConnector[" + base.ID + "]: applying lifetime.");
        if (data == null)
        {
            return;
        }
        lock (sync)
        {
            // Each counter is kept only when present, and the cast truncates the cycle count to a
            // whole number.
            double? energy = num(data["energy_wh"]);
            double? cycles = num(data["charge_starts"]);
            if (energy.HasValue)
            {
                lifetimeEnergy = energy;
            }
            if (cycles.HasValue)
            {
                starts = (long)cycles.Value;
            }
        }
    }

    internal void applyWifi(JObject data)
    {
        onConsole?.Invoke("wallConnector[" + base.ID + "]: applying wifi.");
        if (data == null)
        {
            return;
        }
        lock (sync)
        {
            int? signal = whole(data["wifi_rssi"]);
            string network = text(data["wifi_ssid"]);
            if (signal.HasValue)
            {
                rssi = signal;
            }
            if (network != null)
            {
                // The network name passes through decoded, which turns a base64 form into plain
                // text and leaves any other form unchanged.
                ssid = decoded(network);
            }
        }
    }

    public void derive()
    {
        onConsole?.Invoke("wallConnector[" + base.ID + "]: deriving properties.");
        lock (sync)
        {
            // Availability and the on-state simply follow reachability. lastSeen is refreshed on
            // every derive while the charger is reachable, not only when new data has arrived.
            isAvailable = isReachable;
            isOn = isReachable;
            if (isReachable)
            {
                lastSeen = DateTime.Now;
            }
            // Stage is blank when the charger is unreachable or no state has been received yet,
            // even if the plug flag is set.
            stage = ((!isReachable || !evseState.HasValue) ? string.Empty : (isPluggedIn ? "Plugged In" : "Unplugged"));
            // A missing state counts as -1 and maps to unknown, like 0. States not listed, e.g. 3
            // or 5, fall through to the contactor flag: closed means running and open means
            // plugged.
            status = (isReachable ? evseState.GetValueOrDefault(-1) switch
            {
                -1 or 0 => SOLNOTECApplianceStatus.unknown, 
                1 or 2 or 4 or 6 or 7 => SOLNOTECApplianceStatus.idle, 
                8 => SOLNOTECApplianceStatus.finished, 
                9 => SOLNOTECApplianceStatus.paused, 
                10 or 11 => SOLNOTECApplianceStatus.running, 
                _ => (!isContactorClosed) ? SOLNOTECApplianceStatus.plugged : SOLNOTECApplianceStatus.running, 
            } : SOLNOTECApplianceStatus.offline);
            statusText = resolveStatusText();
            details = resolveDetails();
        }
    }

    private string resolveStatusText()
    {
        onConsole?.Invoke("wallConnector[" + base.ID + "]: resolving status text.");
        if (!isReachable)
        {
            return "Offline";
        }
        // The default branch covers the same unlisted states as the status switch in derive and
        // picks the text from the contactor and plug flags.
        switch (evseState.GetValueOrDefault(-1))
        {
            case 0:
                return "Starting Up";
            case 1:
                return "Standby";
            case 2:
                return "Plugged In";
            case 4:
                return "Plugged In and Ready";
            case 6:
                return "Preparing for Vehicle";
            case 7:
                return "Fault";
            case 8:
                return "Session Complete";
            case 9:
                return "Vehicle Not Ready";
            case 10:
                return "Charging";
            case 11:
                return "Vehicle Responding";
            case -1:
                return "Unknown";
            default:
                if (!isContactorClosed)
                {
                    if (!isPluggedIn)
                    {
                        return "Standby";
                    }
                    return "Plugged In";
                }
                return "Vehicle Responding";
        }
    }

    private List<string> resolveDetails()
    {
        onConsole?.Invoke("wallConnector[" + base.ID + "]: resolving details.");
        // The invariant culture keeps a dot as the decimal separator whatever the controller's
        // locale.
        CultureInfo invariantCulture = CultureInfo.InvariantCulture;
        List<string> list = new List<string>();
        if (powerW.HasValue)
        {
            // Watts are shown as kilowatts with one decimal, e.g. 7680 W gives "Power: 7.7 kW".
            list.Add("Power: " + (powerW.Value / 1000.0).ToString("0.0", invariantCulture) + " kW");
        }
        if (sessionWh.HasValue)
        {
            list.Add("Session: " + (sessionWh.Value / 1000.0).ToString("0.0", invariantCulture) + " kWh");
        }
        // Zero and null durations are left out. The hours figure is the total, so 5400 s shows as
        // "1h 30m" and 90000 s as "25h 0m".
        if (sessionSeconds.HasValue && sessionSeconds > 0)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(sessionSeconds.Value);
            list.Add($"Session time: {(int)timeSpan.TotalHours}h {timeSpan.Minutes}m");
        }
        if (amps.HasValue)
        {
            list.Add("Current: " + amps.Value.ToString("0.0", invariantCulture) + " A");
        }
        if (volts.HasValue)
        {
            list.Add("Voltage: " + volts.Value.ToString("0.0", invariantCulture) + " V");
        }
        if (hertz.HasValue)
        {
            list.Add("Grid: " + hertz.Value.ToString("0.00", invariantCulture) + " Hz");
        }
        if (handleC.HasValue)
        {
            // Fahrenheit is derived from Celsius, e.g. 40.0 C gives 104.0 F.
            list.Add("Handle temp: " + handleC.Value.ToString("0.0", invariantCulture) + " C / " + (handleC.Value * 9.0 / 5.0 + 32.0).ToString("0.0", invariantCulture) + " F");
        }
        if (lifetimeWh.HasValue)
        {
            list.Add("Lifetime: " + (lifetimeWh.Value / 1000.0).ToString("0.00", invariantCulture) + " kWh");
        }
        if (chargeStarts.HasValue)
        {
            list.Add($"Charge starts: {chargeStarts.Value}");
        }
        if (unitAlerts.Count > 0)
        {
            list.Add("Fault flags: " + string.Join(", ", unitAlerts));
        }
        if (wifiRssi.HasValue)
        {
            // The network name in parentheses is added only when one has been received.
            list.Add($"Wi-Fi: {wifiRssi.Value} dBm{((wifiSsid.Length > 0) ? (" (" + wifiSsid + ")") : string.Empty)}");
        }
        if (partNumber.Length > 0)
        {
            list.Add("Part: " + partNumber);
        }
        // The firmware comes from the base class, where applyVersion sets it. It is checked for
        // null as well as empty.
        if (!string.IsNullOrEmpty(base.FirmwareVersion))
        {
            list.Add("Firmware: " + base.FirmwareVersion);
        }
        return list;
    }

    public static double? num(JToken token)
    {
        return SOLNOTECJson.number(token, false);
    }

    /// <summary>
    /// Rounds with the default banker's rounding, so 2.5 gives 2 and 3.5 gives 4. A value whose
    /// magnitude reaches int.MaxValue returns null instead of overflowing the cast.
    /// </summary>
    public static int? whole(JToken token)
    {
        double? number = num(token);
        if (number.HasValue && Math.Abs(number.Value) < int.MaxValue)
        {
            return (int)Math.Round(number.Value);
        }
        return null;
    }

    /// <summary>
    /// Accepts a JSON boolean, a number (where non-zero means true), or text equal to true in any
    /// case. Other text gives false, while a null reference, a JSON null or a non-value token gives
    /// null.
    /// </summary>
    public static bool? flag(JToken token)
    {
        if (!(token is JValue { Value: not null } jValue))
        {
            return null;
        }
        if (jValue.Type == JTokenType.Boolean)
        {
            return (bool)jValue;
        }
        double? number = num(token);
        if (number.HasValue)
        {
            return number.Value != 0.0;
        }
        string value = text(token);
        if (value == null)
        {
            return null;
        }
        return value.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A null reference, an array or an object gives null. Empty text is also turned into null, so
    /// callers can treat both cases as absent.
    /// </summary>
    public static string text(JToken token)
    {
        if (!(token is JValue))
        {
            return null;
        }
        string text = SOLNOTECJson.text(token, null, true);
        if (!string.IsNullOrEmpty(text))
        {
            return text;
        }
        return null;
    }

    /// <summary>
    /// Only strings whose length is a multiple of four are tried as base64, and the result is used
    /// only if it is valid UTF-8 made entirely of printable ASCII (32 to 126), e.g. "SG9tZQ=="
    /// becomes "Home". Anything that fails a check, including invalid base64 caught below, comes
    /// back unchanged, and null becomes empty.
    /// </summary>
    public static string decoded(string raw)
    {
        if (string.IsNullOrEmpty(raw) || raw.Length % 4 != 0)
        {
            return raw ?? string.Empty;
        }
        try
        {
            byte[] bytes = Convert.FromBase64String(raw);
            string text = new UTF8Encoding(false, throwOnInvalidBytes: true).GetString(bytes);
            if (!text.Any(c => c < 32 || c >= 127))
            {
                return text;
            }
            return raw;
        }
        catch
        {
            return raw;
        }
    }
}
