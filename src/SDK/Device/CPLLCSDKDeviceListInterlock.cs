/*
 * Builds an interlocked option list for a button-list device; the overridden factory creates the
 * interlock extension list, and Current and setMode reach it by casting _list.
 */
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
            : base(owner, device, item, number)
        {
        }
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"{Device.Name} List Interlock: {item} Options {number}");
            return new CPLLCSDKExtensionUIListInterlock(Owner, Device.coverType, 100, item, number);
        }
        /// <summary>
        /// Yields an empty string, never null, when _list is null or not an interlock list.
        /// </summary>
        public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
        public void setMode(string mode)
        {
            // The mode is logged even when the cast below fails and nothing is set.
            onConsole?.Invoke("Set Mode " + Device.Name + ": " + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
