/*
 * A button-list device: the owner and device it belongs to, and the extension list of options
 * that the constructor has newList build. A subclass overrides newList to build another kind of
 * list.
 */
using System;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The program that owns a device's extension lists, handed in by the controller.
    /// </summary>
    public interface ICPLLCOwner
    {
    }

    public class CPLLCSDKDeviceButtonList
    {
        public Action<string> onConsole;
        protected readonly CPLLCSDKExtensionUIButtonList _list;

        protected ICPLLCOwner Owner { get; }
        protected SOLNOTECListButtonsDevice Device { get; }

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            Owner = owner;
            Device = device;
            _list = newList(item, number);
        }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(Owner, item, number);
        }
    }
}
