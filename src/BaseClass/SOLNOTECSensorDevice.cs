/*
 * A sensor device's identity and its temperature and humidity readings, each meaningful only when
 * its has-flag is set.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECSensorDevice
    {
        public string ID { get; set; } = String.Empty;
        public string Name { get; set; } = String.Empty;
        public bool hasTemperature { get; set; }
        public double temperature { get; set; }
        public bool hasHumidity { get; set; }
        public double humidity { get; set; }
    }

    /// <summary>
    /// The kind of a weather device's child sensor.
    /// </summary>
    public enum SOLNOTECWeatherSensorKind { unknown, temperature, humidity, wetness }

    /// <summary>
    /// One weather alert of a weather device.
    /// </summary>
    public class SOLNOTECWeatherAlert
    {
    }
}
