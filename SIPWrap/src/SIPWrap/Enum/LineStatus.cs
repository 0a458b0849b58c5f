/*
 * States a phone line can take; Free is zero, so it is the default value.
 */
using System;

namespace SIPWrap.Enum
{
    public enum LineStatus
    {
        Free,
        Incoming,
        Dial,
        Speak,
        Answer
    }
}
