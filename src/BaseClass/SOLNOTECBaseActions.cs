/*
 * The base of a driver: the events it raises to the controller, the address it links to, its
 * link and on-line state and how often it polls. A driver overrides Dispose to tear its links down.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECBaseActions : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onError;
        public Action<SOLNOTECApplianceDevice> onUpdate;
        public Action<SOLNOTECApplianceDevice> onAdd;
        public Action onInvalidIP;
        public Action onBegin;
        public Action onEnd;

        public string Address { get; set; } = String.Empty;
        public bool isLinked { get; set; }
        public bool isOnline { get; set; }
        /// <summary>
        /// How many seconds apart the driver polls its devices.
        /// </summary>
        public int pollingSeconds { get; set; } = 10;

        public virtual void Dispose()
        {
        }
    }
}
