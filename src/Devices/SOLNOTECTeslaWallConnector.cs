/*
 * Keeps a set of charger connections, one per distinct address, and a dictionary of charger
 * objects keyed by the serial in each charger's version answer. Link first tears down the old
 * connections and builds new ones. Each new connection takes over the charger and miss count of an
 * old one with the same host. Link then takes off-line any reachable charger no connection points
 * to, polls once on the caller's thread, and starts a polling helper whose ticks run onPoll,
 * pollAll and refresh for every connection. The chargers, links and poller are guarded by sync,
 * but network requests run outside it. A generation number captured at each Link lets a poll cycle
 * detect that a later Link or Dispose has replaced it, so it stops before changing shared state or
 * raising events. Charger objects are created only when a version answer carries a serial, and they
 * are kept across Dispose and Link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Talks to one or more native Tesla Wall Connector chargers over their local network API.
    /// Each charger is surfaced as its own <see cref="TeslaWallConnectorCharger"/> through
    /// <see cref="Devices"/> (keyed by the charger's version serial). <see cref="onUpdate"/>
    /// carries a state change, <see cref="onAdd"/> a newly added charger, and
    /// <see cref="onAlert"/> an alert key the charger is reporting.
    /// </summary>
    public class SOLNOTECTeslaWallConnector : SOLNOTECBaseActions
    {
        /// <summary>
        /// Matches a bare Infinity or NaN, in any letter case, that follows one of four quoted
        /// error field names, so parse can swap it for 0. For example, "shortError": NaN becomes
        /// "shortError":0. A bare Infinity after any other key is left as is, and that body then
        /// fails to parse.
        /// </summary>
        private static readonly Regex errorValues = new Regex(
            "\"(breakerMismatchError|currentMismatchError|miswiringError|shortError)\"\\s*:\\s*(?:Infinity|NaN)",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Null until Link starts a cycle. clearLinks disposes it and sets it back to null under
        /// sync.
        /// </summary>
        private SOLNOTECPolling poller;
        /// <summary>
        /// Declared volatile so that pollAll and refresh, which read it without the lock, see the
        /// increments made under sync.
        /// </summary>
        private volatile int generation; // Bumped on every link and reset, to orphan a poll cycle still in flight.
        /// <summary>
        /// Read by makeLink when each connection is built, so a change takes effect only for
        /// connections made by the next Link.
        /// </summary>
        private int timeout = 5;
        /// <summary>
        /// Used by checkAddress both for the connection setup and for the request timeout.
        /// </summary>
        private int check = 4;
        /// <summary>
        /// Guards chargers, links, poller and the generation increments. No request to a charger is
        /// made while it is held.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Entries are added only by addCharger, and no code here removes one, so a charger keeps
        /// its last reading across Dispose and re-Link.
        /// </summary>
        private Dictionary<string, TeslaWallConnectorCharger> chargers =
            new Dictionary<string, TeslaWallConnectorCharger>();
        /// <summary>
        /// Replaced by a new list on each Link or clearLinks rather than edited while polls read
        /// it; pollAll iterates a copy taken under the lock.
        /// </summary>
        private List<ChargerLink> links = new List<ChargerLink>();

        /// <summary>
        /// Receives an alert key a charger is reporting, per poll.
        /// </summary>
        public Action<TeslaWallConnectorCharger, string> onAlert;
        /// <summary>
        /// How many seconds a request waits for its answer from a charger.
        /// </summary>
        /// <value>The answer timeout, in seconds (default 5).</value>
        public int timeoutSeconds { get { return timeout; } set { timeout = value; } }
        /// <summary>
        /// How many seconds a charger gets to answer during address checking.
        /// </summary>
        /// <value>The check answer timeout, in seconds (default 4).</value>
        public int checkSeconds { get { return check; } set { check = value; } }
        /// <summary>
        /// Copies the chargers being managed, keyed by version serial. The copy is safe to
        /// enumerate while polls continue.
        /// </summary>
        /// <value>A new dictionary of the charger serials and their devices.</value>
        public Dictionary<string, TeslaWallConnectorCharger> Devices
        {
            get
            {
                lock (sync)
                {
                    // Only the dictionary is copied; the charger objects inside are the same
                    // instances that polls keep updating.
                    return new Dictionary<string, TeslaWallConnectorCharger>(this.chargers);
                }
            }
        }

        /// <summary>
        /// Registers the routine that will receive log messages, and passes it on to the
        /// polling helper, every connection and every charger object.
        /// </summary>
        /// <param name="console">The routine to receive log messages.</param>
        public void setConsole(Action<string> console)
        {
            this.onConsole = console;
            if (this.onConsole != null) this.onConsole(Strings.SOLNOTECTeslaWallConnectorSetConsoleHelp);
            // The pushes below reach only connections and chargers that exist now. Later ones pick
            // up onConsole when makeLink and addCharger create them.
            lock (sync)
            {
                if (this.poller != null) this.poller.onConsole = console;
                foreach (ChargerLink link in this.links) link.http.onConsole = console;
                foreach (TeslaWallConnectorCharger c in this.chargers.Values) c.onConsole = console;
            }
        }

        /// <summary>
        /// Links the given chargers, polls them once and starts the shared polling cycle. The
        /// charger objects are created as each charger first answers.
        /// </summary>
        /// <param name="hosts">The charger IP addresses and host names.</param>
        /// <returns>True if at least one charger answered.</returns>
        public bool Link(IEnumerable<string> hosts)
        {
            // A null host list is treated as empty, both here and in the normalising below.
            if (this.onConsole != null) this.onConsole(Strings.SOLNOTECTeslaWallConnectorLinkHelp + String.Join(",", hosts ?? new string[0]));
            try
            {
                // Runs first, so the old poller stops and the old connections are closed before
                // new ones open. The returned links are used only for their host, charger and miss
                // count, because their http objects are already disposed.
                List<ChargerLink> old = this.clearLinks();
                List<string> keep = (hosts ?? new string[0])
                    .Select(h => this.withoutScheme(h)).Where(h => h.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                List<TeslaWallConnectorCharger> offline = new List<TeslaWallConnectorCharger>();
                int gen;
                lock (this.sync)
                {
                    // clearLinks already bumped the number. This gen is the one passed to pollAll
                    // and to the poller's ticks, so any later Link or Dispose makes this cycle
                    // stop.
                    gen = ++this.generation; // Orphan any poll cycle still running.
                    this.links = new List<ChargerLink>();
                    foreach (string host in keep)
                    {
                        // A null result was already reported through onError by makeLink, and that
                        // address gets no connection.
                        ChargerLink link = this.makeLink(host);
                        if (link != null)
                        {
                            // The hosts are matched case-insensitively. A carried-over charger
                            // makes refresh skip the version lookup and go straight to the vitals
                            // request. A carried-over miss count of 1 means a single further miss
                            // takes the charger off-line.
                            ChargerLink previous = old.FirstOrDefault(o => o.host.Equals(host, StringComparison.OrdinalIgnoreCase));
                            if (previous != null)
                            {
                                // Carry over the charger this address answered as, and its miss count.
                                link.charger = previous.charger;
                                link.misses = previous.misses;
                            }
                            this.links.Add(link);
                        }
                    }
                    // A reachable charger that no remaining link answers as goes off-line.
                    foreach (TeslaWallConnectorCharger c in this.chargers.Values)
                    {
                        // Only chargers that are still reachable are collected, so a charger
                        // already off-line gets no second update.
                        if (c.isReachable && !this.links.Any(link => link.charger == c))
                            offline.Add(c);
                    }
                }
                // The off-line updates are raised after the lock is released, so onUpdate handlers
                // run without sync held.
                foreach (TeslaWallConnectorCharger c in offline)
                {
                    c.setReachable(false);
                    c.derive();
                    if (this.onUpdate != null) this.onUpdate(c);
                }

                this.Address = String.Join(",", keep);
                // With no usable address no poller is started, and isLinked is left as it was.
                if (keep.Count == 0)
                {
                    if (this.onInvalidIP != null) this.onInvalidIP();
                    return false;
                }

                // onBegin and onEnd bracket the first poll. The finally makes sure onEnd is raised
                // even if pollAll throws.
                if (this.onBegin != null) this.onBegin();
                bool reached;
                try { reached = this.pollAll(gen); }
                finally { if (this.onEnd != null) this.onEnd(); }

                // The link exists now, so Dispose tears it down even when no charger answered yet.
                this.isLinked = true;
                lock (this.sync)
                {
                    // When this returns early, onInvalidIP is not raised and no poller is started
                    // for this gen.
                    if (gen != this.generation) return reached; // Disposed or re-linked while polling.
                    // Start the cycle even when this first poll found nothing, so it keeps trying.
                    this.poller = new SOLNOTECPolling();
                    this.poller.onConsole = this.onConsole;
                    this.poller.onException = this.onException;
                    // The lambda captures gen, so every tick polls with this Link's generation and
                    // turns into a no-op once a later Link or Dispose bumps it.
                    this.poller.onTimedout = () => this.onPoll(gen);
                    // pollingSeconds comes from the base class.
                    this.poller.Start(this.pollingSeconds);
                }
                // onInvalidIP is raised even though the poller is running, because no charger
                // answered this first poll.
                if (!reached && this.onInvalidIP != null) this.onInvalidIP();
                return reached;
            }
            catch (Exception ex)
            {
                // An exception anywhere in Link is reported here and gives false, whether or not a
                // poller had been started.
                if (this.onException != null) this.onException(Strings.SOLNOTECTeslaWallConnectorLinkError, ex);
                return false;
            }
        }

        /// <summary>
        /// Checks whether the given address is a native Tesla Wall Connector charger, by asking
        /// its local API for its version within the check answer timeout.
        /// </summary>
        /// <param name="host">The charger IP address.</param>
        /// <returns>
        /// True when the address answers the charger's local API with a charger; false when it
        /// answers but is not one; null when the check could not run (no answer, an empty
        /// address, or an exception).
        /// </returns>
        public bool? checkAddress(string host)
        {
            if (this.onConsole != null) this.onConsole(Strings.SOLNOTECTeslaWallConnectorCheckAddressHelp + host);
            try
            {
                // An address that is blank after trimming gives null without any network request.
                string address = this.withoutScheme(host);
                if (address.Length == 0) return null;
                // This connection is used only for this check and is closed at the end of the
                // using block. Its onException is null, so failures show only through its Link,
                // Answered and Succeeded results, while exceptions still reach the catch below.
                using (SOLNOTECHttp http = new SOLNOTECHttp(false, true))
                {
                    http.onConsole = this.onConsole;
                    http.onException = null;
                    if (!http.Link(Strings.SOLNOTECTeslaWallConnectorCheckAddressUri +
                        address + Strings.SOLNOTECTeslaWallConnectorCheckAddressPath, this.checkSeconds,
                        Strings.SOLNOTECTeslaWallConnectorCheckAddressMethod)) return null;
                    // Set after Link, so the version request also waits checkSeconds.
                    http.TimeOut = this.checkSeconds;
                    string body = http.getString(Strings.SOLNOTECTeslaWallConnectorVersionPath, 1);
                    // No answer at all gives null, which callers can tell apart from false, an
                    // answer that is not a charger.
                    if (!http.Answered) return null;
                    JObject json = SOLNOTECTeslaWallConnector.parse(body);
                    // True only when the request succeeded and the body holds a non-null serial.
                    // For example, an answer with an error status is answered but not succeeded,
                    // so it gives false.
                    return http.Succeeded && TeslaWallConnectorCharger.text(
                        json == null ? null : json[Strings.SOLNOTECTeslaWallConnectorSerialProperty]) != null;
                }
            }
            catch (Exception ex)
            {
                if (this.onException != null) this.onException(Strings.SOLNOTECTeslaWallConnectorCheckAddressError, ex);
                return null;
            }
        }

        // Trims an entered address down to a bare IP address or host name: drops a scheme and
        // anything after the first "/".
        private string withoutScheme(string entry)
        {
            this.onConsole?.Invoke(Strings.SOLNOTECTeslaWallConnectorWithoutSchemeHelp + entry);
            // A null entry becomes empty, which Link drops and checkAddress turns into null.
            string host = (entry ?? String.Empty).Trim();
            if (host.StartsWith(Strings.SOLNOTECTeslaWallConnectorHttpScheme, StringComparison.OrdinalIgnoreCase))
                host = host.Substring(Strings.SOLNOTECTeslaWallConnectorHttpScheme.Length);
            else if (host.StartsWith(Strings.SOLNOTECTeslaWallConnectorHttpsScheme, StringComparison.OrdinalIgnoreCase))
                host = host.Substring(Strings.SOLNOTECTeslaWallConnectorHttpsScheme.Length);
            int slash = host.IndexOf('/');
            return slash < 0 ? host : host.Substring(0, slash);
        }

        // Builds one connection. A null return means the connection could not be set up.
        private ChargerLink makeLink(string host)
        {
            this.onConsole?.Invoke(Strings.SOLNOTECTeslaWallConnectorMakeLinkHelp + host);
            // Each connection gets its own http object. Its timeout and its Link both use
            // timeoutSeconds as read at this moment.
            ChargerLink link = new ChargerLink { host = host, http = new SOLNOTECHttp(false, true) };
            link.http.onConsole = this.onConsole;
            link.http.onException = this.onException;
            link.http.TimeOut = this.timeoutSeconds;
            if (link.http.Link(Strings.SOLNOTECTeslaWallConnectorCheckAddressUri + host +
                Strings.SOLNOTECTeslaWallConnectorCheckAddressPath, this.timeoutSeconds,
                Strings.SOLNOTECTeslaWallConnectorCheckAddressMethod)) return link;
            // A connection that cannot be set up is closed here, so the caller only has to check
            // for null.
            link.http.Dispose();
            if (this.onError != null) this.onError(Strings.SOLNOTECTeslaWallConnectorSkipError + host + Strings.SOLNOTECTeslaWallConnectorNotChargerError);
            return null;
        }

        // Stops polling, drops the connections, and invalidates any poll cycle still running.
        // Called holding no lock.
        private List<ChargerLink> clearLinks()
        {
            if (this.onConsole != null) this.onConsole(Strings.SOLNOTECTeslaWallConnectorClearConnectionsHelp);
            List<ChargerLink> old;
            lock (this.sync)
            {
                this.generation++; // Orphan the cycle still in flight, if any.
                // Disposed under the lock, so onPoll, which reads the poller under the same lock,
                // finds either the live poller or null.
                if (this.poller != null) { this.poller.Dispose(); this.poller = null; }
                old = this.links;
                foreach (ChargerLink link in old)
                {
                    // The teardown may abort the poll's answer wait, which throws; that is
                    // the work being cancelled, not an error to report.
                    link.http.onException = null;
                    link.http.Dispose();
                }
                // Later polls see this empty list until Link fills a new one.
                this.links = new List<ChargerLink>();
            }
            // The returned links hold disposed http objects and must not be polled.
            return old;
        }

        /// <summary>
        /// Stops polling and discards every connection.
        /// </summary>
        public override void Dispose()
        {
            if (this.onConsole != null) this.onConsole(Strings.SOLNOTECTeslaWallConnectorDisposeHelp);
            try
            {
                // Also bumps the generation, so a cycle still in flight stops before it raises any
                // more events.
                this.clearLinks();
                // Set after clearLinks. Chargers and the Devices dictionary are left as they are.
                this.isLinked = false;
                // The charger objects are kept, holding their last reading; the next Link
                // reuses them by version serial.
            }
            catch (Exception ex)
            {
                if (this.onException != null) this.onException(Strings.SOLNOTECTeslaWallConnectorDisposeHelp, ex);
            }
        }

        /// <summary>
        /// Runs on each poller tick with the generation the tick was created for.
        /// </summary>
        private void onPoll(int gen)
        {
            if (this.onConsole != null) this.onConsole(Strings.SOLNOTECTeslaWallConnectorPollerHelp + gen);
            try
            {
                bool reached = this.pollAll(gen);
                SOLNOTECPolling poll;
                // The poller is fetched only if this cycle is still current, so an orphaned cycle
                // never reports a result to a newer poller.
                lock (this.sync) { poll = (gen == this.generation && this.poller != null) ? this.poller : null; }
                if (poll == null) return;
                // The result is reported outside the lock.
                if (reached) poll.Succeeded(); else poll.Failed();
            }
            catch (Exception ex)
            {
                if (this.onException != null) this.onException(Strings.SOLNOTECTeslaWallConnectorPollerError, ex);
            }
        }

        // One poll cycle: a refresh of every link. A cycle that finds itself orphaned stops
        // where it is and leaves isOnline alone.
        private bool pollAll(int gen)
        {
            if (this.onConsole != null) this.onConsole(Strings.SOLNOTECTeslaWallConnectorPollerUpdateHelp + gen);
            List<ChargerLink> current;
            // A stale generation gives an empty list, so the loop is skipped and the check below
            // returns false.
            lock (this.sync) { current = (gen == this.generation) ? this.links.ToList() : new List<ChargerLink>(); }
            bool reached = false;
            foreach (ChargerLink link in current)
            {
                // Checked before each connection, since every refresh can wait up to the request
                // timeout and a Link or Dispose can happen meanwhile.
                if (gen != this.generation) return false;
                if (this.refresh(link, gen)) reached = true;
            }
            if (gen != this.generation) return false;
            // True when at least one connection answered this cycle. For example, with two links
            // where one answers, isOnline is true.
            this.isOnline = reached;
            return reached;
        }

        // Refreshes one connection: on its first answer the charger object is created from the
        // version serial and announced through onAdd, and every answer is then overlaid on the
        // derived state. A charger whose connection misses two answers in a row goes off-line.
        private bool refresh(ChargerLink l, int gen)
        {
            this.onConsole?.Invoke(Strings.SOLNOTECTeslaWallConnectorRefreshHelp + l.host);
            try
            {
                // version is filled only on the first-answer path. vitals is filled early only
                // when addCharger has just created the charger.
                JObject version = null, vitals = null;
                TeslaWallConnectorCharger charger;
                if (l.charger == null)
                {
                    version = this.request(l, Strings.SOLNOTECTeslaWallConnectorVersionPath);
                    string serial = TeslaWallConnectorCharger.text(version == null ? null : version[Strings.SOLNOTECTeslaWallConnectorSerialProperty]);
                    // The message is reported once per run of answers without a serial. The first
                    // such answer logs it and sets the flag; later answered polls stay quiet. A
                    // poll with no answer clears the flag, so the next answered non-charger
                    // reports again.
                    if (serial == null)
                    {
                        if (l.http.Answered && !l.reportedNotCharger)
                            this.onError?.Invoke(Strings.SOLNOTECTeslaWallConnectorSkipError + l.host + Strings.SOLNOTECTeslaWallConnectorNotChargerError);
                        l.reportedNotCharger = l.http.Answered; // remembered only for the one-time message above
                        return false;
                    }
                    l.reportedNotCharger = false;
                    // Checked before addCharger, so an orphaned cycle never adds a charger to the
                    // dictionary or raises onAdd.
                    if (gen != this.generation) return false;
                    // A newly created charger returns its first vitals answer, and it then runs
                    // through the steps below as well, so onUpdate follows onAdd in the same
                    // refresh. For an existing serial this returns null, and vitals is requested
                    // next.
                    vitals = this.addCharger(l, serial);
                }
                charger = l.charger;
                if (vitals == null) vitals = this.request(l, Strings.SOLNOTECTeslaWallConnectorVitalsPath);
                if (gen != this.generation) return false; // Re-linked while waiting on the charger.

                if (vitals == null)
                {
                    // Counts consecutive missed vitals answers. The first miss only counts; the
                    // second takes the charger off-line. Further misses keep counting but raise no
                    // update, because isReachable gates the update.
                    l.misses++;
                    if (l.misses >= 2 && charger.isReachable)
                    {
                        charger.setReachable(false);
                        charger.derive();
                        if (this.onUpdate != null) this.onUpdate(charger);
                    }
                    return false;
                }
                // Any answer resets the count, so misses have to be consecutive.
                l.misses = 0;

                charger.setAddress(l.host);
                charger.setReachable(true);
                if (version != null) charger.applyVersion(version);
                // applyVitals returns a non-null string when there is an alert to raise; that string is
                // passed to onAlert below.
                string alert = charger.applyVitals(vitals);
                // polls counts only answered refreshes and is post-incremented, so this runs on
                // the 1st, 11th, 21st answer and so on. polls is not carried over by Link, so a
                // new Link repeats these requests on its first answer.
                if (l.polls++ % 10 == 0)
                {
                    charger.applyLifetime(this.request(l, Strings.SOLNOTECTeslaWallConnectorLifetimePath));
                    charger.applyWifi(this.request(l, Strings.SOLNOTECTeslaWallConnectorWifiPath));
                    // The version is requested again only if this refresh did not already fetch
                    // it and the firmware version is still empty.
                    if (version == null && String.IsNullOrEmpty(charger.FirmwareVersion))
                        charger.applyVersion(this.request(l, Strings.SOLNOTECTeslaWallConnectorVersionPath));
                }
                charger.derive();
                // An orphaned cycle has already updated the charger object, but it raises no
                // events.
                if (gen != this.generation) return true;
                if (this.onUpdate != null) this.onUpdate(charger);
                // The alert is raised on every poll it is returned, not only when it changes.
                if (alert != null && this.onAlert != null) this.onAlert(charger, alert);
                return true;
            }
            catch (Exception ex)
            {
                // An exception gives false without adding to the miss count.
                if (this.onException != null) this.onException(Strings.SOLNOTECTeslaWallConnectorRefreshHelp + l.host, ex);
                return false;
            }
        }

        // Attaches the connection to the charger object for the serial, creating and announcing
        // it when the serial has not been seen before. Returns the new charger's first answer,
        // or null when the charger already existed.
        private JObject addCharger(ChargerLink l, string serial)
        {
            this.onConsole?.Invoke(Strings.SOLNOTECTeslaWallConnectorAddHelp + l.host + Strings.SOLNOTECTeslaWallConnectorSeparator + serial);
            TeslaWallConnectorCharger charger;
            bool added;
            lock (this.sync)
            {
                // An existing serial keeps its object. A charger reached at a second address, or
                // again after Dispose and Link, shares the same instance.
                added = !this.chargers.TryGetValue(serial, out charger);
                if (added)
                {
                    charger = new TeslaWallConnectorCharger(serial, l.host);
                    charger.onConsole = this.onConsole;
                    this.chargers[serial] = charger;
                }
                // Attached under the lock, so Link's off-line check, which reads each link's
                // charger under sync, sees the new charger.
                l.charger = charger;
            }
            charger.setAddress(l.host);
            // For an existing charger the caller makes the vitals request itself.
            if (!added) return null;
            JObject vitals = this.request(l, Strings.SOLNOTECTeslaWallConnectorVitalsPath);
            // onAdd is raised below even when this first vitals request gets no answer. In that
            // case setReachable is called with false.
            charger.setReachable(vitals != null);
            charger.applyVitals(vitals);
            charger.derive();
            // Raised outside the lock, after the charger has been filled and derived.
            if (this.onAdd != null) this.onAdd(charger);
            return vitals;
        }

        // Asks a connection for one of the charger's local API paths, logging (but not raising)
        // any answer that is not success, so every path fails the same way.
        private JObject request(ChargerLink l, string path)
        {
            this.onConsole?.Invoke(Strings.SOLNOTECTeslaWallConnectorTryHelp + l.host + Strings.SOLNOTECTeslaWallConnectorSeparator + path);
            string body = l.http.getString(path, 1);
            // A failed request is only logged. The reason is the status when the charger answered,
            // or the no-answer reason otherwise, and every failure returns null.
            if (!l.http.Succeeded)
            {
                string reason = l.http.Answered
                    ? String.Format(Strings.SOLNOTECHttpStatusFormat, l.http.Status) : l.http.NoAnswerReason;
                this.onConsole?.Invoke(Strings.SOLNOTECTeslaWallConnectorSkipError + l.host + Strings.SOLNOTECTeslaWallConnectorSeparator + path + Strings.SOLNOTECTeslaWallConnectorFailed + reason);
                return null;
            }
            // A successful answer with an unreadable body also returns null, with no log message.
            return SOLNOTECTeslaWallConnector.parse(body);
        }

        /// <summary>
        /// Parses a charger local API body as JSON, tolerating bare <c>Infinity</c> and
        /// <c>NaN</c> values in its error fields (not valid JSON), and a body missing its
        /// closing brace.
        /// </summary>
        /// <param name="body">The response body.</param>
        /// <returns>The parsed object, or null when the body is empty or unreadable.</returns>
        public static JObject parse(string body)
        {
            if (String.IsNullOrWhiteSpace(body)) return null;
            // For example, {"shortError":NaN,"x":1} becomes {"shortError":0,"x":1} before parsing.
            string clean = SOLNOTECTeslaWallConnector.errorValues.Replace(body.Trim(), "\"$1\":0");
            // Try as given first.
            try { return JObject.Parse(clean); } catch { }
            if (clean.EndsWith("}")) return null; // closed but unreadable; padding cannot help
            // Otherwise retry with a closing brace appended.
            try { return JObject.Parse(clean + "}"); }
            catch { return null; }
        }

        // One connection to a charger address.
        private sealed class ChargerLink
        {
            /// <summary>
            /// The normalised address, also used to match connections across Links.
            /// </summary>
            public string host;
            public SOLNOTECHttp http;
            /// <summary>
            /// Null until an answer carries a version serial.
            /// </summary>
            public TeslaWallConnectorCharger charger;
            /// <summary>
            /// Consecutive missed vitals answers; carried across Link by host.
            /// </summary>
            public int misses;
            /// <summary>
            /// Answered refreshes since this connection was made; drives the every-tenth-answer
            /// requests.
            /// </summary>
            public int polls;
            /// <summary>
            /// Set only after an answered request without a serial, to keep the not-a-charger
            /// message to once per run.
            /// </summary>
            public bool reportedNotCharger;
        }
    }
}
