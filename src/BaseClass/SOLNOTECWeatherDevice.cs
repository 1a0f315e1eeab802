/*
 * Holds weather readings as plain settable properties and does no parsing or network work of its
 * own. The weather device type adds wind, rain, UV, solar radiation, lightning, battery,
 * elevation, conditions text, forecast, alerts and child sensors to the readings it inherits. Each
 * group of readings pairs with a has-flag, and readers check that flag before using the values, as
 * the device's ToString does. The forecast, alerts and sensors lists start empty rather than null,
 * so Count works on a fresh object, and the two timestamps hold DateTime.MinValue until assigned.
 * Forecast-day and sensor objects fill those lists, and each of the three types gives a one-line
 * ToString for console logs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Weather monitor readings: the device-level values, the child sensors, the derived
    /// conditions text and the forecast. Each group of readings is meaningful only when the
    /// matching <i>hasX</i> flag is set.
    /// </summary>
    public class SOLNOTECWeatherDevice : SOLNOTECSensorDevice
    {
        /// <summary>
        /// True when the device reports wind readings.
        /// </summary>
        public bool hasWind { get; set; }
        /// <summary>
        /// Current average wind speed.
        /// </summary>
        public double windSpeed { get; set; }
        /// <summary>
        /// Current wind gust speed.
        /// </summary>
        public double windGust { get; set; }
        /// <summary>
        /// Current wind lull speed.
        /// </summary>
        public double windLull { get; set; }
        /// <summary>
        /// Compass heading the wind is coming from, in whole degrees.
        /// </summary>
        public long windDirection { get; set; }
        /// <summary>
        /// True when the device reports rain readings.
        /// </summary>
        public bool hasRain { get; set; }
        /// <summary>
        /// True while it is raining.
        /// </summary>
        public bool isRaining { get; set; }
        /// <summary>
        /// Current rain rate.
        /// </summary>
        public double rainRate { get; set; }
        /// <summary>
        /// Rain accumulated today.
        /// </summary>
        public double rainToday { get; set; }
        /// <summary>
        /// True when the device reports a UV reading.
        /// </summary>
        public bool hasUV { get; set; }
        /// <summary>
        /// Current UV index.
        /// </summary>
        public double uv { get; set; }
        /// <summary>
        /// True when the device reports a solar radiation reading.
        /// </summary>
        public bool hasSolarRadiation { get; set; }
        /// <summary>
        /// Current solar radiation.
        /// </summary>
        public long solarRadiation { get; set; }
        /// <summary>
        /// True when the device reports lightning readings.
        /// </summary>
        public bool hasLightning { get; set; }
        /// <summary>
        /// Distance of the last strike detected.
        /// </summary>
        public long lightningDistance { get; set; }
        /// <summary>
        /// Strikes detected.
        /// </summary>
        public long lightningCount { get; set; }
        /// <summary>
        /// When the most recent strike was detected.
        /// </summary>
        public DateTime lightningTime { get; set; } = DateTime.MinValue;
        /// <summary>
        /// True when the device reports a battery reading.
        /// </summary>
        public bool hasBattery { get; set; }
        /// <summary>
        /// Current sensor battery voltage, in volts.
        /// </summary>
        public double batteryVolts { get; set; }
        /// <summary>
        /// True when <see cref="conditions"/> and <see cref="forecast"/> carry data.
        /// </summary>
        public bool hasForecast { get; set; }
        /// <summary>
        /// The derived conditions text, or empty.
        /// </summary>
        public string conditions { get; set; } = String.Empty;
        /// <summary>
        /// The device's forecast, one entry per day.
        /// </summary>
        public List<SOLNOTECWeatherForecast> forecast { get; set; } = new List<SOLNOTECWeatherForecast>();
        /// <summary>
        /// When the readings were last updated.
        /// </summary>
        public DateTime updated { get; set; } = DateTime.MinValue;
        /// <summary>
        /// True when <see cref="alerts"/> carries data.
        /// </summary>
        public bool hasAlerts { get; set; }
        /// <summary>
        /// The current weather alerts for this device.
        /// </summary>
        public List<SOLNOTECWeatherAlert> alerts { get; set; } = new List<SOLNOTECWeatherAlert>();
        /// <summary>
        /// True when <see cref="sensors"/> carries data.
        /// </summary>
        public bool hasSensors { get; set; }
        /// <summary>
        /// The device's child sensors with their current readings.
        /// </summary>
        public List<SOLNOTECWeatherSensor> sensors { get; set; } = new List<SOLNOTECWeatherSensor>();
        /// <summary>
        /// True when the pressure reading is a station pressure rather than a
        /// sea-level-reduced one.
        /// </summary>
        public bool isStationPressure { get; set; }
        /// <summary>
        /// True when <see cref="elevation"/> holds a reading.
        /// </summary>
        public bool hasElevation { get; set; }
        /// <summary>
        /// Elevation above sea level.
        /// </summary>
        public double elevation { get; set; }

        /// <summary>
        /// Produces a one-line description of this weather device, for console logging.
        /// </summary>
        /// <returns>A console-friendly summary of the device's weather readings.</returns>
        public override string ToString()
        {
            // Temperature and humidity come from the inherited readings. Wind, rain and lightning
            // are printed only when their has-flag is set, and print <None> otherwise. Doubles use
            // the invariant culture, so the decimal point is the same on any system; the long and
            // bool values are joined by plain concatenation. Lull, rain rate, UV, solar, battery,
            // alerts and sensors are left out, and the forecast appears only as a day count. For
            // example, hasWind with speed 3.5, gust 7.2 and direction 270 gives ", Wind=3.5,
            // Gust=7.2, 270". hasRain with isRaining true and 1.2 today gives ", Rain=True,
            // Today=1.2".
            return "Weather device: EntityID=" + this.ID + ", Name=" + this.Name +
                ", Temperature=" + (this.hasTemperature ? this.temperature.ToString(CultureInfo.InvariantCulture) : "<None>") +
                ", Humidity=" + (this.hasHumidity ? this.humidity.ToString(CultureInfo.InvariantCulture) : "<None>") +
                ", Wind=" + (this.hasWind ? this.windSpeed.ToString(CultureInfo.InvariantCulture) + ", Gust=" + this.windGust.ToString(CultureInfo.InvariantCulture) + ", " + this.windDirection : "<None>") +
                ", Rain=" + (this.hasRain ? this.isRaining + ", Today=" + this.rainToday.ToString(CultureInfo.InvariantCulture) : "<None>") +
                ", Lightning=" + (this.hasLightning ? this.lightningCount + " strikes, " + this.lightningDistance : "<None>") +
                ", ForecastDays=" + this.forecast.Count;
        }
    }

    /// <summary>
    /// One day of the weather device's forecast.
    /// </summary>
    public class SOLNOTECWeatherForecast
    {
        /// <summary>
        /// The calendar date the forecast is for.
        /// </summary>
        public DateTime date { get; set; } = DateTime.MinValue;
        /// <summary>
        /// The forecast conditions text, or empty.
        /// </summary>
        public string conditions { get; set; } = String.Empty;
        /// <summary>
        /// The forecast icon tag, or empty.
        /// </summary>
        public string icon { get; set; } = String.Empty;
        /// <summary>
        /// The forecast daytime high.
        /// </summary>
        public double high { get; set; }
        /// <summary>
        /// The forecast overnight low.
        /// </summary>
        public double low { get; set; }
        /// <summary>
        /// Probability of precipitation for the day, in whole percent.
        /// </summary>
        public long precipChance { get; set; }

        /// <summary>
        /// Produces a one-line description of this forecast day, for console logging.
        /// </summary>
        /// <returns>A console-friendly summary of the forecast day.</returns>
        public override string ToString()
        {
            // Unlike the device's line, the date and the doubles here become text through
            // concatenation, which uses the current culture, so the date form and the decimal
            // separator follow the system settings. The icon is not printed. Under a culture with
            // a decimal point, a day with high 21.5, low 12 and precipChance 40 ends in ",
            // High=21.5, Low=12, PrecipChance=40".
            return "Forecast day: Date=" + this.date + ", Conditions=" + this.conditions +
                ", High=" + this.high + ", Low=" + this.low + ", PrecipChance=" + this.precipChance;
        }
    }

    /// <summary>
    /// One child sensor of a weather device.
    /// </summary>
    public class SOLNOTECWeatherSensor
    {
        /// <summary>
        /// The sensor's id.
        /// </summary>
        public string id { get; set; } = String.Empty;
        /// <summary>
        /// The sensor's display name.
        /// </summary>
        public string name { get; set; } = String.Empty;
        /// <summary>
        /// The kind of sensor.
        /// </summary>
        public SOLNOTECWeatherSensorKind kind { get; set; }
        /// <summary>
        /// False when the sensor was reported as not present.
        /// </summary>
        public bool isPresent { get; set; }
        /// <summary>
        /// The sensor's temperature reading.
        /// </summary>
        public double temperature { get; set; }
        /// <summary>
        /// The sensor's humidity reading, in whole percent, or -1 when the sensor does not report
        /// humidity.
        /// </summary>
        public long humidity { get; set; } = -1;
        /// <summary>
        /// The sensor's value reading.
        /// </summary>
        public double value { get; set; }
        /// <summary>
        /// True when the sensor reads wet.
        /// </summary>
        public bool isWet { get; set; }

        /// <summary>
        /// Produces a one-line description of this weather sensor, for console logging.
        /// </summary>
        /// <returns>A console-friendly summary of the sensor.</returns>
        public override string ToString()
        {
            // The IsPresent part appears only for a sensor marked absent, so present sensors print
            // nothing for it. Humidity prints as the raw number, so a sensor without humidity
            // shows "Humidity=-1". The kind enum prints by member name when its value is a defined
            // member. For example, an absent sensor with id "s1", name "Porch" and temperature
            // 18.5 gives "Weather sensor: ID=s1, Name=Porch, Kind=", then the kind, then ",
            // IsPresent=False, Temperature=18.5".
            return "Weather sensor: ID=" + this.id + ", Name=" + this.name + ", Kind=" + this.kind +
                (this.isPresent ? String.Empty : ", IsPresent=False") + ", Temperature=" + this.temperature +
                ", Humidity=" + this.humidity + ", Value=" + this.value + ", IsWet=" + this.isWet;
        }
    }
}
