using System;

namespace SIPWrap
{
    public partial class SipConfig
    {
        /// <summary>
        /// An empty device name leaves the choice to the system's default device.
        /// </summary>
        private static readonly String default_device = String.Empty;
    }
}
