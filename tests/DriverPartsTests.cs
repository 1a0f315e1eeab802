/*
 * Xunit tests for four driver parts: a debug switch that turns on and off as a flag file appears
 * and disappears, the home version read from CONTROLLER_VERSION, the mode list of an interlocked
 * button list, and the text that weather devices and sensors give from ToString. The debug and
 * version tests change environment variables and Console.Out for the whole process, so they rely
 * on test parallelization being disabled for the assembly.
 */
using System;
using System.IO;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;
using Xunit;

public class DriverPartsTests
{
    [Fact]
    public void DebugSwitchFollowsItsFlagFileAndLogsOnlyWhileOn()
    {
        // The switch looks for its flag file in the folder named by SOLNOTEC_FLAGS, so a fresh
        // temp folder keeps flag files from other runs out of this test.
        string folder = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("SOLNOTEC_FLAGS", folder);
        // The old writer is kept so the finally block can restore it, because the switch's log
        // lines go to the console and are checked at the end.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            using SOLNOTECDebugSwitch debug = new SOLNOTECDebugSwitch(typeof(SOLNOTECTeslaWallConnector).Assembly, "Test", false);
            // This is nullable so that a switch that has not reported yet is different from one
            // that reported off.
            bool? changed = null;
            debug.onChanged = on => changed = on;
            debug.Start();
            // This is logged while the switch is still off, so it must not appear in the captured
            // output.
            debug.Log("before");
            File.WriteAllText(Path.Combine(folder, "SOLNOTECTeslaWallConnector.debug"), "");
            // SpinUntil checks the flag for up to 5000 ms and returns false on timeout, which
            // fails the assert instead of hanging the test.
            Assert.True(SpinWait.SpinUntil(() => changed == true, 5000));
            debug.Log("while on");
            File.Delete(Path.Combine(folder, "SOLNOTECTeslaWallConnector.debug"));
            Assert.True(SpinWait.SpinUntil(() => changed == false, 5000));
            Assert.False(debug.isOn);
        }
        finally
        {
            // These are restored even when an assert fails, so later tests do not write into this
            // writer or see the temp folder.
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("SOLNOTEC_FLAGS", null);
        }
        Assert.DoesNotContain("before", output.ToString());
        Assert.Contains("Test: while on", output.ToString());
        Assert.Contains("is no longer debugging.", output.ToString());
    }

    // The version is looked up at once only three times, so this one test takes all three.
    [Fact]
    public void HomeVersionReadsTheConsoleAnswerAndComparesIt()
    {
        // With no version set, version() gives "" and the test expects atLeast with true as its
        // third argument to pass.
        Environment.SetEnvironmentVariable("CONTROLLER_VERSION", null);
        Assert.True(SOLNOTECHomeVersion.atLeast(9, 0, true));
        Assert.Equal("", SOLNOTECHomeVersion.version());
        // Only the number after "v" is kept, so "Crestron Home OS v3.12.5" gives "3.12.5".
        Environment.SetEnvironmentVariable("CONTROLLER_VERSION", "Crestron Home OS v3.12.5");
        Assert.Equal("3.12.5", SOLNOTECHomeVersion.version());
        // The variable is cleared but 3.12.5 is still compared, so the earlier answer must be
        // kept: 3.10 and 2.20 are at or below it, while 3.13 and 4.0 are above it.
        Environment.SetEnvironmentVariable("CONTROLLER_VERSION", null);
        Assert.True(SOLNOTECHomeVersion.atLeast(3, 10));
        Assert.False(SOLNOTECHomeVersion.atLeast(3, 13));
        Assert.True(SOLNOTECHomeVersion.atLeast(2, 20));
        Assert.False(SOLNOTECHomeVersion.atLeast(4, 0));
    }

    class PlainList : CPLLCSDKDeviceListInterlock
    {
        /// <summary>
        /// The arguments are the same as in the plain interlock list below, so only the newList
        /// override differs.
        /// </summary>
        public PlainList() : base(null, new SOLNOTECListButtonsDevice(), "Mode", 3) { }
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number) => new CPLLCSDKExtensionUIButtonList(null, item, number);
    }

    [Fact]
    public void InterlockListGivesTheModeSetAndEmptyWithoutAnInterlock()
    {
        CPLLCSDKDeviceListInterlock modes = new CPLLCSDKDeviceListInterlock(null, new SOLNOTECListButtonsDevice(), "Mode", 3);
        Assert.Equal("", modes.Current);
        modes.setMode("Mode 2");
        Assert.Equal("Mode 2", modes.Current);
        PlainList plain = new PlainList();
        plain.setMode("Mode 2");
        Assert.Equal("", plain.Current);
    }

    [Fact]
    public void WeatherLinesShowReadingsOnlyWithTheirFlags()
    {
        // Readings are set but no has-flag is on yet, so every reading prints as <None>.
        SOLNOTECWeatherDevice device = new SOLNOTECWeatherDevice { ID = "w1", Name = "Yard", temperature = 21.5, windSpeed = 3.5, windGust = 7.2, windDirection = 270 };
        Assert.Equal("Weather device: EntityID=w1, Name=Yard, Temperature=<None>, Humidity=<None>, Wind=<None>, Rain=<None>, Lightning=<None>, ForecastDays=0", device.ToString());
        device.hasTemperature = device.hasWind = device.hasRain = device.hasLightning = true;
        device.rainToday = 1.2;
        device.lightningCount = 2;
        device.lightningDistance = 8;
        device.forecast.Add(new SOLNOTECWeatherForecast());
        Assert.Equal("Weather device: EntityID=w1, Name=Yard, Temperature=21.5, Humidity=<None>, Wind=3.5, Gust=7.2, 270, Rain=False, Today=1.2, Lightning=2 strikes, 8, ForecastDays=1", device.ToString());
        SOLNOTECWeatherSensor sensor = new SOLNOTECWeatherSensor { id = "s1", name = "Porch", kind = SOLNOTECWeatherSensorKind.temperature };
        // A new sensor shows humidity -1 and IsPresent=False, and the IsPresent part is left out
        // once it is true.
        Assert.Contains(", Kind=temperature, IsPresent=False, Temperature=0, Humidity=-1,", sensor.ToString());
        sensor.isPresent = true;
        Assert.DoesNotContain("IsPresent", sensor.ToString());
    }
}
