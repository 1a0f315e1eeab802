/*
 * The extension lists a button-list device shows: a list of number options named from item
 * ("Mode 1", "Mode 2", ...), and the interlocked list, where one option at a time is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly List<string> options;

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string item, int number)
        {
            options = Enumerable.Range(1, number).Select(i => item + " " + i).ToList();
        }
    }

    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int join, string item, int number)
            : base(owner, item, number)
        {
        }

        /// <summary>
        /// The chosen option, or empty while none is chosen.
        /// </summary>
        public string Current { get; private set; } = String.Empty;

        /// <summary>
        /// Chooses the option named mode, which unchooses the one before; a name that is not an
        /// option changes nothing.
        /// </summary>
        public void setMode(string mode)
        {
            if (options.Contains(mode)) Current = mode;
        }
    }
}
