/*
 * Exercises the charger driver end to end against StandIn servers, each built with a serial and
 * optional vitals JSON, whose answers a test can rewrite with write while the driver polls. The
 * tests cover linking and address cleanup, telling a charger from another answer or from none,
 * status and power derived from vitals, alerts and going offline across polls, keeping charger
 * objects across Dispose and relinking, and the lenient JSON parser. Waits for poll results use
 * SpinWait.SpinUntil with a time limit, and callbacks collect into concurrent queues or
 * Interlocked counters so they can be read while polls add to them.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Xunit;

public class ConnectorTests
{
    /// <summary>
    /// Links one StandIn and returns its charger. Both are disposed on return, so callers assert
    /// the readings set during Link itself.
    /// </summary>
    static TeslaWallConnectorCharger linkOne(string vitals)
    {
        using StandIn standIn = new StandIn("S1", vitals);
        using SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector();
        Assert.True(connector.Link(new[] { standIn.address }));
        return connector.Devices["S1"];
    }

    [Fact]
    public void LinkAddsEachChargerBySerialWithItsReadings()
    {
        using StandIn one = new StandIn("S1"), two = new StandIn("S2", "{\"evse_state\": 1, \"vehicle_connected\": false}");
        using SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector();
        ConcurrentQueue<string> added = new ConcurrentQueue<string>();
        connector.onAdd = device => added.Enqueue(device.ID);
        // The scheme and path are dropped, so the https form of the second address is the same one.
        Assert.True(connector.Link(new[] { "http://" + one.address + "/setup", two.address, "HTTPS://" + two.address + "/" }));
        // Address keeps each distinct host and port once, in order, joined by a comma, with no
        // scheme or path.
        Assert.Equal(one.address + "," + two.address, connector.Address);
        // onAdd fires once per charger in address order; the repeated second address adds nothing.
        Assert.Equal(new[] { "S1", "S2" }, added);
        TeslaWallConnectorCharger charging = connector.Devices["S1"], standby = connector.Devices["S2"];
        Assert.Equal((SOLNOTECApplianceStatus.running, "Charging", "Plugged In"), (charging.status, charging.statusText, charging.stage));
        // At the 240.0 V checked below, 7680 W means 32 A on one phase; the detail line rounds it
        // to one decimal of kW, 7.7.
        Assert.Equal(7680, charging.powerW);
        Assert.Contains("Power: 7.7 kW", charging.details);
        Assert.Contains("Voltage: 240.0 V", charging.details);
        Assert.Contains("Wi-Fi: -58 dBm (Garage)", charging.details);
        Assert.Contains("Lifetime: 1500.00 kWh", charging.details);
        Assert.Contains("Firmware: 24.28.3", charging.details);
        Assert.Equal((SOLNOTECApplianceStatus.idle, "Standby", "Unplugged"), (standby.status, standby.statusText, standby.stage));
    }

    [Fact]
    public void LinkWithNoUsableAddressReportsInvalid()
    {
        using SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector();
        bool invalid = false;
        connector.onInvalidIP = () => invalid = true;
        // A blank entry and a scheme with no host both leave no usable address, so Link returns
        // false, raises onInvalidIP and leaves isLinked false.
        Assert.False(connector.Link(new[] { " ", "http://" }));
        Assert.True(invalid);
        Assert.False(connector.isLinked);
    }

    [Fact]
    public void CheckAddressTellsChargerFromOtherAnswerAndNoAnswer()
    {
        using StandIn charger = new StandIn("S1"), other = new StandIn("S2");
        other.write("version", "{\"firmware_version\": \"1.0\"}");
        using SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector { checkSeconds = 2 };
        // checkAddress gives true for a charger, false for an answer that lacks its serial, and
        // null when the address is blank or nothing answers; checkSeconds bounds the wait on the
        // unused port.
        Assert.True(connector.checkAddress(charger.address));
        Assert.False(connector.checkAddress(other.address));
        Assert.Null(connector.checkAddress("  "));
        Assert.Null(connector.checkAddress("127.0.0.1:" + StandIn.freePort()));
    }

    [Fact]
    public void AnswerWithoutSerialIsReportedOnceAsNotACharger()
    {
        using StandIn other = new StandIn("S1");
        other.write("version", "{}");
        using SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector { pollingSeconds = 1 };
        ConcurrentQueue<string> errors = new ConcurrentQueue<string>();
        int refreshes = 0;
        connector.onError = errors.Enqueue;
        connector.setConsole(line => { if (line.StartsWith("teslaWallConnector: refresh")) Interlocked.Increment(ref refreshes); });
        Assert.False(connector.Link(new[] { other.address }));
        // At one-second polling, four refreshes mean the address was tried several times, yet the
        // not-a-charger error must appear only once.
        Assert.True(SpinWait.SpinUntil(() => refreshes >= 4, 10000));
        Assert.Single(errors);
        Assert.Empty(connector.Devices);
    }

    [Fact]
    public void PollsRaiseOneAlertPerChangeAndTwoMissesTakeTheChargerOffline()
    {
        // Not under using, because the test disposes it near the end to make the charger stop
        // answering.
        StandIn standIn = new StandIn("S1", "{\"evse_state\": 1, \"vehicle_connected\": false}");
        using SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector { pollingSeconds = 1, timeoutSeconds = 1 };
        ConcurrentQueue<string> alerts = new ConcurrentQueue<string>();
        connector.onAlert = (charger, alert) => alerts.Enqueue(alert);
        connector.Link(new[] { standIn.address });
        standIn.write("vitals", "{\"evse_state\": 4, \"vehicle_connected\": true}");
        // Each rewrite of vitals is one change, so each step raises one alert, named by the new
        // stage.
        Assert.True(SpinWait.SpinUntil(() => alerts.Count == 1, 10000));
        standIn.write("vitals", "{\"evse_state\": 7, \"vehicle_connected\": true}");
        Assert.True(SpinWait.SpinUntil(() => alerts.Count == 2, 10000));
        standIn.write("vitals", "{\"evse_state\": 1, \"vehicle_connected\": false}");
        Assert.True(SpinWait.SpinUntil(() => alerts.Count == 3, 10000));
        Assert.Equal(new[] { "Plugged In", "Fault", "Unplugged" }, alerts);

        TeslaWallConnectorCharger charger = connector.Devices["S1"];
        ConcurrentQueue<SOLNOTECApplianceStatus> updates = new ConcurrentQueue<SOLNOTECApplianceStatus>();
        // Hooked only now so that the earlier status changes are not counted.
        connector.onUpdate = device => updates.Enqueue(device.status);
        standIn.Dispose();
        // The limit is wide because several polls have to fail first; afterwards exactly one
        // update, offline, must have been raised.
        Assert.True(SpinWait.SpinUntil(() => !charger.isAvailable, 15000));
        Assert.Equal(SOLNOTECApplianceStatus.offline, charger.status);
        Assert.Equal(SOLNOTECApplianceStatus.offline, Assert.Single(updates));
    }

    [Fact]
    public void DisposeAndNewLinkKeepTheChargerObject()
    {
        using StandIn standIn = new StandIn("S1");
        using SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector();
        connector.Link(new[] { standIn.address });
        TeslaWallConnectorCharger charger = connector.Devices["S1"];
        // Dispose unlinks but keeps Devices, and a new Link reuses the same charger object instead
        // of adding a second one.
        connector.Dispose();
        Assert.False(connector.isLinked);
        Assert.Same(charger, connector.Devices["S1"]);
        Assert.True(connector.Link(new[] { standIn.address }));
        Assert.Same(charger, connector.Devices.Values.Single());
    }

    [Fact]
    public void LinkToOtherAddressTakesTheOldChargerOffline()
    {
        using StandIn one = new StandIn("S1"), two = new StandIn("S2");
        using SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector();
        connector.Link(new[] { one.address });
        connector.Link(new[] { two.address });
        // The first charger stays in Devices but is marked offline once the link moves to another
        // address.
        Assert.Equal(SOLNOTECApplianceStatus.offline, connector.Devices["S1"].status);
        Assert.True(connector.Devices["S2"].isAvailable);
    }

    /// <summary>
    /// State 7 gives idle and Fault. State 3 falls through: contactor_closed gives running, then
    /// vehicle_connected gives plugged with Plugged In, and otherwise plugged with Standby. No
    /// state gives unknown.
    /// </summary>
    [Theory]
    [InlineData("{\"evse_state\": 7}", SOLNOTECApplianceStatus.idle, "Fault")]
    [InlineData("{\"evse_state\": 3, \"contactor_closed\": true}", SOLNOTECApplianceStatus.running, "Vehicle Responding")]
    [InlineData("{\"evse_state\": 3, \"vehicle_connected\": true}", SOLNOTECApplianceStatus.plugged, "Plugged In")]
    [InlineData("{\"evse_state\": 3}", SOLNOTECApplianceStatus.plugged, "Standby")]
    [InlineData("{}", SOLNOTECApplianceStatus.unknown, "Unknown")]
    public void EvseStateGivesStatusAndTextWithContactorFallThrough(string vitals, SOLNOTECApplianceStatus status, string text)
    {
        TeslaWallConnectorCharger charger = linkOne(vitals);
        Assert.Equal((status, text), (charger.status, charger.statusText));
    }

    /// <summary>
    /// Three phases: 230×16 + 230×16 + 230×10 = 3680 + 3680 + 2300 = 9660 W. With voltageC_v 0 it
    /// is one phase, grid_v × vehicle_current_a = 240 × 32 = 7680, and currentA_a is ignored. A
    /// current of -1 gives -240, clamped to 0.
    /// </summary>
    [Theory]
    [InlineData("\"voltageA_v\": 230, \"voltageB_v\": 230, \"voltageC_v\": 230, \"currentA_a\": 16, \"currentB_a\": 16, \"currentC_a\": 10", 9660)]
    [InlineData("\"voltageC_v\": 0, \"currentA_a\": 16", 7680)]
    [InlineData("\"vehicle_current_a\": -1", 0)]
    public void PowerIsThreePhaseSumOrSinglePhaseProductClampedAtZero(string fields, double watts)
    {
        Assert.Equal(watts, linkOne("{\"grid_v\": 240, \"vehicle_current_a\": 32, " + fields + "}").powerW);
    }

    [Fact]
    public void ParseToleratesErrorInfinityAndMissingBraceButNotAClosedUnreadableBody()
    {
        // NaN reads as 0 and lowercase infinity is accepted. A body missing its final brace still
        // parses, while a value left out after a colon, or a blank body, gives null.
        Assert.Equal(0, (int)SOLNOTECTeslaWallConnector.parse("{\"shortError\": NaN, \"miswiringError\":infinity, \"x\": 1}")["shortError"]);
        Assert.Equal(2, (int)SOLNOTECTeslaWallConnector.parse("{\"x\": 2")["x"]);
        Assert.Null(SOLNOTECTeslaWallConnector.parse("{\"x\": }"));
        Assert.Null(SOLNOTECTeslaWallConnector.parse(" "));
    }
}
