/*
 * Contract for a SIP phone wrapper. Callers log in with a SipConfig, then place, answer, end and
 * transfer calls and play sounds on numbered lines. Progress is observed through the events. Most
 * operations come as a pair, one without a line id and one taking line_id explicitly.
 * SetCurrentLine picks a line, GetLine, GetFreeLine and GetLines expose LineInfo state, and
 * LastStatus exposes a SipStatus.
 */
using System;
using System.Collections.Generic;

using SIPWrap;
using SIPWrap.Enum;
using SIPWrap.Arguments;

namespace SIPWrap.Interface
{
    public interface ISipPhone
    {
        event EventHandler<SipStatusArgs> OnSipStatus;

        event EventHandler OnChangeLine;
        
        event EventHandler<CallStatusArgs> OnIncomingCall;

        event EventHandler<CallStatusArgs> OnEstablishedCall;

        event EventHandler<CallStatusArgs> OnCallEnd;

        event EventHandler<CallStatusArgs> OnOutgoingCall;

        event EventHandler<CallStatusArgs> OnTransferred;

        event EventHandler<PlayStatusArgs> OnPlayStart;

        event EventHandler<PlayStatusArgs> OnPlayEnd;

        event EventHandler<ToneReceiveArgs> OnReceiveDtmf;

        SipStatus LastStatus { get; }

        void Login(SipConfig config);

        void Shutdown();

        /// <summary>
        /// Both Call overloads return bool and take an optional tag that defaults to null. C#
        /// default values are compiled into calling code, so changing the default only takes effect
        /// once callers are rebuilt.
        /// </summary>
        bool Call(string phone, object tag = null);

        bool Call(string phone, int line_id, object tag = null);

        void Answer();

        void Answer(int line_id);

        void EndCall();

        void EndCall(int line_id);

        void TransferCall(string destination);

        void TransferCall(string destination, int line_id);

        void PlayFile(SoundFileInfo sound);

        void PlayFile(SoundFileInfo sound, int line_id);

        void PlayFileAdd(SoundFileInfo sound, int line_id);

        void PlayStop();

        void PlayStop(int line_id);

        bool IsLineOccupied(int line_id);

        bool IsPhoneServed(string phone);

        void SetCurrentLine(int index);

        LineInfo GetLine(int index);

        LineInfo GetFreeLine();

        IReadOnlyList<LineInfo> GetLines();

        void SetDtmfFilter(int value);
    }
}
