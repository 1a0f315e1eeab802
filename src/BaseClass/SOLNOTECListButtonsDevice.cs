/*
 * A device shown as a list of buttons, with the cover type its list is drawn with.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECListButtonsDevice
    {
        public string Name { get; set; } = String.Empty;
        public string coverType { get; set; } = String.Empty;
    }
}
