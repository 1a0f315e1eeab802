/*
 * An appliance as the driver publishes it to the controller: its identity, what it can do, the
 * alerts it can raise and its current availability, stage, status and details.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECApplianceStatus { unknown, idle, finished, paused, running, plugged, offline }

    public class SOLNOTECApplianceDevice
    {
        public Action<string> onConsole;

        public string ID { get; set; } = String.Empty;
        public string Address { get; set; } = String.Empty;
        public string SerialNumber { get; set; } = String.Empty;
        public string Name { get; set; } = String.Empty;
        public string Manufacturer { get; set; } = String.Empty;
        public string Model { get; set; } = String.Empty;
        public string FirmwareVersion { get; set; } = String.Empty;
        public string applianceType { get; set; } = String.Empty;
        public bool isAvailable { get; set; }
        public bool hasStage { get; set; }
        public bool canControl { get; set; }
        public bool canStart { get; set; }
        public bool canStop { get; set; }
        /// <summary>
        /// The names of the alerts the appliance can raise.
        /// </summary>
        public List<string> alerts { get; set; } = new List<string>();
        public bool isOn { get; set; }
        public DateTime lastSeen { get; set; } = DateTime.MinValue;
        public string stage { get; set; } = String.Empty;
        public SOLNOTECApplianceStatus status { get; set; }
        public string statusText { get; set; } = String.Empty;
        public List<string> details { get; set; } = new List<string>();
        public string lastAlert { get; set; } = String.Empty;
        public DateTime lastAlertTime { get; set; } = DateTime.MinValue;
    }
}
