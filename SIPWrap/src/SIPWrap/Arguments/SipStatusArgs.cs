/*
 * Event payload that reports a SIP status value together with a text message; both constructors
 * are internal. Each constructor runs the shared runtime setup, sets the message to an empty
 * string and calls the instance helper. The two-argument form then stores the status and the
 * message.
 */
using System;
using System.Runtime.CompilerServices;
using SIPWrap.Enum;

namespace SIPWrap.Arguments
{
    public partial class SipStatusArgs : EventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SipStatusArgs()
        {
            InitializeRuntime();
            // Gives Message a non-null value when the parameterless constructor is used; the
            // two-argument constructor later replaces it with msg, which may itself be null.
            _message = string.Empty;
            Xsh8BuCd2HKDgI30hiJ(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SipStatusArgs(SIPWrap.Enum.SipStatus status, string msg)
        {
            InitializeRuntime();
            _message = string.Empty;
            Xsh8BuCd2HKDgI30hiJ(this);
            Status = status;
            Message = msg;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            mkdRdOyO0OMFHT0ChH.GZkgHpDInKpMOZ01My.sgUxlj0zQECw6();
        }

        private SIPWrap.Enum.SipStatus _status;
        private string _message;

        public SIPWrap.Enum.SipStatus Status
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _status;
            }
            // The setter is internal, so outside the assembly Status is read-only.
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                _status = value;
            }
        }

        public string Message
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _message;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                _message = value;
            }
        }
    }
}
