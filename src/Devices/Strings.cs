/*
 * The driver's own console texts and the charger's local HTTP API names and paths.
 */
namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Every text is a compile-time constant, so console lines and request paths built from these
    /// change only here. Several are fragments with other text appended, which is why many end in a
    /// space or begin with a comma.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// The number goes in place of {0}, so 404 reads as "HTTP 404".
        /// </summary>
        internal const string SOLNOTECHttpStatusFormat = "HTTP {0}";
        internal const string SOLNOTECTeslaWallConnectorHttpScheme = "http://";
        internal const string SOLNOTECTeslaWallConnectorHttpsScheme = "https://";
        internal const string SOLNOTECTeslaWallConnectorCheckAddressUri = "http://";
        internal const string SOLNOTECTeslaWallConnectorCheckAddressPath = "/";
        internal const string SOLNOTECTeslaWallConnectorCheckAddressMethod = "GET";
        /// <summary>
        /// Request paths under /api/1/. The charger server in stubs/Charger answers each one from
        /// the JSON file named by its last segment, such as vitals.json or wifi_status.json, and
        /// answers 404 when that file is missing.
        /// </summary>
        internal const string SOLNOTECTeslaWallConnectorVersionPath = "/api/1/version";
        internal const string SOLNOTECTeslaWallConnectorVitalsPath = "/api/1/vitals";
        internal const string SOLNOTECTeslaWallConnectorLifetimePath = "/api/1/lifetime";
        internal const string SOLNOTECTeslaWallConnectorWifiPath = "/api/1/wifi_status";
        /// <summary>
        /// The tests expect a version answer without this property, such as a body of {}, to be
        /// treated as not a charger.
        /// </summary>
        internal const string SOLNOTECTeslaWallConnectorSerialProperty = "serial_number";
        internal const string SOLNOTECTeslaWallConnectorSeparator = ": ";
        internal const string SOLNOTECTeslaWallConnectorFailed = " failed: ";
        /// <summary>
        /// The skip text and its ending go together: the trailing space and the leading comma show
        /// that another text goes between them.
        /// </summary>
        internal const string SOLNOTECTeslaWallConnectorSkipError = "teslaWallConnector: skipping ";
        internal const string SOLNOTECTeslaWallConnectorNotChargerError = ", not a Wall Connector.";
        internal const string SOLNOTECTeslaWallConnectorSetConsoleHelp = "teslaWallConnector: console set.";
        internal const string SOLNOTECTeslaWallConnectorLinkHelp = "teslaWallConnector: link ";
        internal const string SOLNOTECTeslaWallConnectorLinkError = "teslaWallConnector: link exception.";
        internal const string SOLNOTECTeslaWallConnectorCheckAddressHelp = "teslaWallConnector: check address ";
        internal const string SOLNOTECTeslaWallConnectorCheckAddressError = "teslaWallConnector: check address exception.";
        internal const string SOLNOTECTeslaWallConnectorWithoutSchemeHelp = "teslaWallConnector: without scheme ";
        internal const string SOLNOTECTeslaWallConnectorMakeLinkHelp = "teslaWallConnector: make link ";
        internal const string SOLNOTECTeslaWallConnectorClearConnectionsHelp = "teslaWallConnector: clearing connections.";
        internal const string SOLNOTECTeslaWallConnectorDisposeHelp = "teslaWallConnector: disposing.";
        /// <summary>
        /// The trailing space is there so a generation number can follow.
        /// </summary>
        internal const string SOLNOTECTeslaWallConnectorPollerHelp = "teslaWallConnector: poll, generation ";
        internal const string SOLNOTECTeslaWallConnectorPollerError = "teslaWallConnector: poll exception.";
        internal const string SOLNOTECTeslaWallConnectorPollerUpdateHelp = "teslaWallConnector: polling all, generation ";
        /// <summary>
        /// The tests count console lines that start with this text to measure refreshes, so
        /// rewording it changes what they see.
        /// </summary>
        internal const string SOLNOTECTeslaWallConnectorRefreshHelp = "teslaWallConnector: refresh ";
        internal const string SOLNOTECTeslaWallConnectorAddHelp = "teslaWallConnector: add ";
        internal const string SOLNOTECTeslaWallConnectorTryHelp = "teslaWallConnector: request ";
    }
}
