/*
 * Does the controller's part, which cannot be had here, and no more: links the driver to the
 * charger addresses on the command line, lets a few poll cycles run and prints what it reports.
 * The driver's own console lines show while debugging is on (a SOLNOTEC.debug flag file).
 */
using System;
using System.Threading;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Device;

using SOLNOTECDebugSwitch debug = new SOLNOTECDebugSwitch(typeof(SOLNOTECTeslaWallConnector).Assembly, "Example", false);
debug.Start();
SOLNOTECTeslaWallConnector connector = new SOLNOTECTeslaWallConnector { pollingSeconds = 2 };
connector.setConsole(debug.Log);
connector.onError = message => CrestronConsole.PrintLine("error: " + message);
connector.onInvalidIP = () => CrestronConsole.PrintLine("invalid address");
connector.onAdd = device => CrestronConsole.PrintLine("added: " + device.Name + " at " + device.Address);
connector.onUpdate = device => CrestronConsole.PrintLine("update: " + device.Name + " " + device.status + ", " + device.statusText);
connector.onAlert = (device, alert) => CrestronConsole.PrintLine("alert: " + device.Name + " " + alert);
foreach (string address in args)
    CrestronConsole.PrintLine("checkAddress " + address + ": " + (connector.checkAddress(address)?.ToString() ?? "no answer"));
connector.Link(args);
Thread.Sleep(5 * connector.pollingSeconds * 1000);
foreach (TeslaWallConnectorCharger charger in connector.Devices.Values)
    CrestronConsole.PrintLine(charger.Name + ": " + charger.status + ", " + charger.statusText + "\n  " + String.Join("\n  ", charger.details));
CrestronConsole.PrintLine("OS version: " + SOLNOTECHomeVersion.version() + ", at least 3.0: " + SOLNOTECHomeVersion.atLeast(3, 0));
connector.Dispose();

CPLLCSDKDeviceListInterlock modes = new CPLLCSDKDeviceListInterlock(new Owner(), new SOLNOTECListButtonsDevice { Name = "Charger modes" }, "Mode", 3);
modes.setMode("Mode 2");
CrestronConsole.PrintLine("interlock current: " + modes.Current);
CrestronConsole.PrintLine(new SOLNOTECWeatherDevice { ID = "w1", Name = "Yard", hasTemperature = true, temperature = 21.5 }.ToString());

/// <summary>
/// The controller program that owns the extension lists.
/// </summary>
sealed class Owner : ICPLLCOwner
{
}
