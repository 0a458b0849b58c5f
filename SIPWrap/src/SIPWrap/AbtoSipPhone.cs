/*
 * Wraps a SIP phone object from the SDK as an ISipPhone that tracks a fixed set of numbered lines
 * and raises .NET events for status, call, playback and DTMF changes. Login builds and configures
 * the phone and starts initialization. SDK callbacks then move LastStatus from Initialization to
 * Initialized, which rebuilds the lines, and on to Registered. Call, Answer and EndCall act only
 * once LastStatus is Registered. Per-line state lives in LineInfo objects that the calls fill in
 * and that _resetLine clears when a call ends. Every event is raised through
 * Task.Factory.StartNew, so handlers run on pool threads rather than on the SDK callback thread.
 */
using SIPVoipSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SIPWrap.Arguments;
using SIPWrap.Enum;
using SIPWrap.Interface;

namespace SIPWrap
{
    public partial class AbtoSipPhone : ISipPhone
    {
        #region Events

        /// <summary>
        /// Carries each status change that is also stored in LastStatus, with the raw SDK message
        /// or a short reason text as the descriptor.
        /// </summary>
        public event EventHandler<SipStatusArgs> OnSipStatus;
        private void NotifySipStatus(SipStatus Status, string Descriptor = null)
        {
            OnSipStatus?.Invoke(this, new SipStatusArgs(Status, Descriptor));
        }

        public event EventHandler OnChangeLine;
        private void NotifyOnChangeLine()
        {
            // Copying the delegate to a local first means a handler that unsubscribes on another
            // thread between the check and the call cannot leave a null delegate to invoke.
            EventHandler handler = OnChangeLine;
            handler?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<CallStatusArgs> OnTransferred;
        private void NotifyOnTransferred(LineInfo line, DestinationInfo destination)
        {
            OnTransferred?.Invoke(this, new CallStatusArgs(line, destination));
        }

        public event EventHandler<CallStatusArgs> OnIncomingCall;
        private void NotifyOnIncomingCall(LineInfo line, DestinationInfo destination)
        {
            OnIncomingCall?.Invoke(this, new CallStatusArgs(line, destination));
        }

        public event EventHandler<CallStatusArgs> OnOutgoingCall;
        private void NotifyOnOutgoingCall(LineInfo line, DestinationInfo destination)
        {
            OnOutgoingCall?.Invoke(this, new CallStatusArgs(line, destination));
        }

        public event EventHandler<CallStatusArgs> OnEstablishedCall;
        private void NotifyOnEstablishedCall(LineInfo line, DestinationInfo destination)
        {
            OnEstablishedCall?.Invoke(this, new CallStatusArgs(line, destination));
        }

        public event EventHandler<CallStatusArgs> OnCallEnd;
        private void NotifyOnCallEnd(LineInfo line, DestinationInfo destination)
        {
            OnCallEnd?.Invoke(this, new CallStatusArgs(line, destination));
        }

        public event EventHandler<PlayStatusArgs> OnPlayStart;
        private void NotifyOnPlayStart(LineInfo info, SoundFileInfo sound)
        {
            OnPlayStart?.Invoke(this, new PlayStatusArgs(info, sound));
        }

        public event EventHandler<PlayStatusArgs> OnPlayEnd;
        private void NotifyOnPlayEnd(LineInfo info, SoundFileInfo sound)
        {
            OnPlayEnd?.Invoke(this, new PlayStatusArgs(info, sound));
        }

        public event EventHandler<ToneReceiveArgs> OnReceiveDtmf;
        private void NotifyOnReceiveDtmf(LineInfo line, string digit)
        {
            OnReceiveDtmf?.Invoke(this, new ToneReceiveArgs(line, digit));
        }

        #endregion Events

        #region Fields

        /// <summary>
        /// The wrapper's lifecycle state, from None through Initialization and Initialized to
        /// Registered or an error state. Login, Shutdown and the call methods test it to decide
        /// whether to act.
        /// </summary>
        public SipStatus LastStatus { get; private set; } = SipStatus.None;

        /// <summary>
        /// License credentials stored by SetKey and copied into the phone config by Login, so
        /// SetKey must come before Login to take effect.
        /// </summary>
        private string _login_id = "";
        private string _login_key = "";
        private int _max_lines;

        /// <summary>
        /// Set only by _phone_OnLineSwiched from the SDK's line switch callback, so it follows the
        /// SDK's current line. The overloads without a line id look it up through GetLine.
        /// </summary>
        private int CurrentLine { get; set; }

        private CAbtoPhone _phone;

        private List<LineInfo> _lines;

        /// <summary>
        /// Decides per line index whether a received DTMF digit is passed on. Its entry for a line
        /// is removed when that line is reset.
        /// </summary>
        private ToneFilter _dtmf_filter;
        /// <summary>
        /// Lock taken by both Call overloads, so two threads cannot claim the same free line
        /// between finding it and marking it Dial.
        /// </summary>
        private object _syncObj;

        /// <summary>
        /// Set from SipConfig.HoldResponse and HoldTimeout in Login. When on, an answered incoming
        /// call is held for _hold_timeout milliseconds before talk starts.
        /// </summary>
        private bool _answer_on_hold;
        private int _hold_timeout;

        #endregion Fields

        #region Common

        public void SetKey(string id, string key)
        {
            _login_id = id;
            _login_key = key;
        }

        private void _phone_OnInitialized(RegistrationEvent o, int status, string sip_reason_phrase, int sip_response_code)
        {
            Console.WriteLine($"Initialized {o} {status} {sip_reason_phrase}");
        }

        /// <summary>
        /// Does nothing without a phone or when LastStatus is None. Otherwise it sets the
        /// registration expiry to zero and applies the config; in SIP an expiry of zero asks the
        /// registrar to drop the binding.
        /// </summary>
        private void _ShutDownCommon()
        {
            if (_phone == null)
                return;
            if (LastStatus == SipStatus.None)
                return;

            _phone.Config.RegExpire = 0;
            System.Threading.Thread.Sleep(100);
            _phone.ApplyConfig();
        }

        /// <summary>
        /// Returns an empty list when no phone exists. Otherwise it reads the config indexer at
        /// each position from 0 to PlaybackDeviceCount minus 1, so two devices give config[0] and
        /// config[1].
        /// </summary>
        public List<string> GetPlaybackDevices()
        {
            if (_phone == null)
                return new List<string>();
            var config = _phone.Config;
            int count = config.PlaybackDeviceCount;
            var devices = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                devices.Add(config[i]);
            }
            return devices;
        }

        #endregion Common

        #region Phone Events

        /// <summary>
        /// Matching is done on a lower-cased copy, so "&lt;INIT-OK&gt;" counts the same as
        /// "&lt;init-ok&gt;". The original msg still goes out as the descriptor.
        /// </summary>
        private void _phone_OnInitializeMessage(string msg)
        {
            string text = msg.ToLowerInvariant();
            if (text.Contains("<init-ok>"))
            {
                // Lines are rebuilt before the status becomes Initialized, so code reacting to
                // Initialized finds a fresh set of Free lines.
                _initializeLines();
                LastStatus = SipStatus.Initialized;
                Task.Factory.StartNew(() => NotifySipStatus(SipStatus.Initialized, msg));
                return;
            }

            // A message with the info marker and no error marker is progress only and leaves
            // LastStatus unchanged. "<init-info><init-error>" or any unknown text falls through to
            // InitializedError.
            if (text.Contains("<init-info>") && !text.Contains("<init-error>"))
                return;

            LastStatus = SipStatus.InitializedError;
            Task.Factory.StartNew(() => NotifySipStatus(SipStatus.InitializedError, msg));
        }

        /// <summary>
        /// Either success marker, in any letter case, gives Registered. Every other registration
        /// message gives RegisteredError, which blocks calls until a later success message arrives.
        /// </summary>
        private void _phone_OnRegistered(string msg)
        {
            string text = msg.ToLowerInvariant();
            if (text.Contains("<reg-ok>") || text.Contains("<reg-ok-alt>"))
            {
                LastStatus = SipStatus.Registered;
                Task.Factory.StartNew(() => NotifySipStatus(SipStatus.Registered, msg));
            }
            else
            {
                LastStatus = SipStatus.RegisteredError;
                Task.Factory.StartNew(() => NotifySipStatus(SipStatus.RegisteredError, msg));
            }
        }

        private void _phone_OnLineSwiched(int newLine)
        {
            CurrentLine = newLine;
            Task.Factory.StartNew(NotifyOnChangeLine);
        }

        private void _phone_OnEstablishedConnection(string addressFrom, string addressTo, int connectionId, int lineId)
        {
            var line = GetLine(lineId);
            if (line == null)
                return;

            line.ConnectionId = connectionId;
        }

        /// <summary>
        /// An incoming call is rejected at once, and OnCallEnd is raised with null arguments, when
        /// the caller address does not parse or the line id is unknown. Handlers of OnCallEnd must
        /// therefore accept null args.
        /// </summary>
        private void _phone_OnIncomingCall(string addressFrom, int lineId)
        {
            var dest = DestinationInfo.Parse(addressFrom);
            var line = GetLine(lineId);
            if (dest == null || line == null)
            {
                _phone.RejectCallLine(lineId);
                Task.Factory.StartNew(() => OnCallEnd?.Invoke(this, null));
                return;
            }

            // Marking the line Incoming here is what lets _phone_OnEstablishedCall later tell an
            // answered incoming call from an outgoing one.
            line.Status = LineStatus.Incoming;
            line.Destination = dest;
            Task.Factory.StartNew(() => NotifyOnIncomingCall(line, dest));
        }

        private void _phone_OnEstablishedCall(string msg, int lineId)
        {
            var line = GetLine(lineId);
            if (line == null)
                return;

            // These sleeps block the SDK callback thread: with a hold timeout of 2000 the callback
            // waits 500 + 2000 + 500 = 3000 ms before the line becomes IncomingTalk.
            if (_answer_on_hold && line.Status == LineStatus.Incoming)
            {
                System.Threading.Thread.Sleep(500);
                _phone.HoldCall(lineId);
                System.Threading.Thread.Sleep(_hold_timeout);
                _phone.HoldRetrieveCall(lineId);
                System.Threading.Thread.Sleep(500);
            }

            // Incoming becomes IncomingTalk. Every other status, Dial included, becomes
            // OutgoingTalk.
            line.Status = line.Status == LineStatus.Incoming ? LineStatus.IncomingTalk : LineStatus.OutgoingTalk;
            Task.Factory.StartNew(() => NotifyOnEstablishedCall(line, line.Destination));
        }

        private void _phone_OnToneReceived(int tone, int connectionId, int lineId)
        {
            var line = GetLine(lineId);
            if (line == null)
                return;

            // The tone arrives as a character code that is turned into a one-character string, so
            // 53 becomes "5".
            string digit = Convert.ToChar(tone).ToString();
            // Digits refused by the filter are neither stored on the line nor announced.
            if (!_dtmf_filter.TryInput(line.Index, digit))
                return;

            line.AddDtmf(digit);
            Task.Factory.StartNew(() => NotifyOnReceiveDtmf(line, digit));
        }

        /// <summary>
        /// Stores the connection id reported at clearing. The line itself is freed only by
        /// _phone_OnClearedCall.
        /// </summary>
        private void _phone_OnClearedConnection(int connectionId, int lineId, int status)
        {
            var line = GetLine(lineId);
            if (line == null)
                return;

            line.ConnectionId = connectionId;
        }

        /// <summary>
        /// For an unknown line id, OnCallEnd is raised with null arguments and no line is touched.
        /// </summary>
        private void _phone_OnClearedCall(string msg, int status, int lineId)
        {
            var line = GetLine(lineId);
            if (line == null)
            {
                Task.Factory.StartNew(() => OnCallEnd?.Invoke(this, null));
                return;
            }

            // The destination is captured before _resetLine clears it. Handlers get the line
            // already reset to Free, together with the destination the call had.
            var destination = line.Destination;
            _resetLine(line.Index);
            Task.Factory.StartNew(() => NotifyOnCallEnd(line, destination));
        }

        private void _phone_OnPlayFinished(string msg, int lineId)
        {
            var line = GetLine(lineId);
            if (line == null)
                return;

            // The sound is read before it is cleared, so OnPlayEnd still names the file that
            // finished while the line already shows no sound.
            var sound = line.Sound;
            line.SetSound(null);
            Task.Factory.StartNew(() => NotifyOnPlayEnd(line, sound));
        }

        #endregion Phone Events

        #region Lines

        private void _initializeLines()
        {
            foreach (LineInfo line in _lines.ToArray())
            {
                line.Dispose();
            }
            _lines.Clear();

            for (int index = 1; index <= _max_lines; index++)
            {
                _lines.Add(new LineInfo { Index = index });
            }
        }

        public LineInfo GetLine(int index)
        {
            // An index with no matching line, such as CurrentLine before any line switch, gives
            // null for the callers' null checks. Snapshotting with ToArray lets the search run on
            // a copy while _lines is cleared and refilled by _initializeLines.
            return _lines.ToArray().FirstOrDefault(o => o.Index == index);
        }

        /// <summary>
        /// Returns the Free line with the lowest position in the list, or null when every line is
        /// busy.
        /// </summary>
        public LineInfo GetFreeLine()
        {
            return _lines.ToArray().FirstOrDefault(o => o.Status == LineStatus.Free);
        }

        private void _resetLine(int index)
        {
            var line = _lines.ToArray().First(o => o.Index == index);
            if (line == null)
                return;

            // Clears every per-call field and marks the line Free, so GetFreeLine and Call may
            // reuse it.
            line.Tag = null;
            line.ConnectionId = -1;
            line.Destination = null;
            line.Sound = null;
            line.PlayFile = false;
            line.ClearDtmf();
            line.Status = LineStatus.Free;
            _dtmf_filter.Remove(index);
        }

        /// <summary>
        /// A read-only view over the live list, not a copy, so it shows lines rebuilt later by
        /// _initializeLines.
        /// </summary>
        public IReadOnlyList<LineInfo> GetLines() => _lines.AsReadOnly();

        #endregion Lines

        #region Login/Logout

        /// <summary>
        /// Does nothing while an initialization is running or done. From Registered or an error
        /// state it shuts down and rebuilds the phone.
        /// </summary>
        public void Login(SipConfig setting)
        {
            if (LastStatus == SipStatus.Initialized)
                return;
            if (LastStatus == SipStatus.Initialization)
                return;

            _answer_on_hold = setting.HoldResponse;
            _hold_timeout = setting.HoldTimeout;

            // Shutdown runs first so any earlier registration expires and the lines are reset
            // before _createPhone builds a new phone.
            Shutdown();
            _createPhone();
            System.Threading.Thread.Sleep(100);

            var config = _phone.Config;
            config.LogLevel = LogLevelType.eLogDebug;
            // A trailing backslash is trimmed before appending, so "C:\logs\" and "C:\logs" both
            // give "C:\logs\phone.log". A blank LogPath uses the current directory.
            config.LogPath = !string.IsNullOrWhiteSpace(setting.LogPath)
                ? setting.LogPath.TrimEnd('\\') + "\\phone.log"
                : Environment.CurrentDirectory.TrimEnd('\\') + "\\phone.log";
            config.LicenseUserId = _login_id;
            config.LicenseKey = _login_key;
            config.OverridePlayingFileEnabled = true;
            config.MixerFilePlayerEnabled = 0;
            config.RegDomain = setting.Server;
            config.ListenPort = setting.Port;
            config.ProxyDomain = setting.OutboundServer;
            config.RegUser = setting.User;
            config.RegPass = setting.Password;
            config.RegAuthId = setting.AuthId;
            config.UserAgent = setting.UserAgent;
            config.RegExpire = setting.RegExpire;
            config.KeepAliveTimeRTP = 60;
            config.KeepAliveTimeSIP = 30;
            config.MixerFilePlayerEnabled = 0;
            config.ActivePlaybackDevice = setting.ActivePlaybackDevice;
            config.RingerDevice = setting.RingerDevice;
            config.ActiveRecordDevice = "Default device";
            config.TonesTypesToDetect = 1;
            config.EchoCancelationEnabled = 0;
            System.Threading.Thread.Sleep(100);
            _phone.ApplyConfig();

            try
            {
                // The config has already been applied at this point. A blank user or server only
                // stops initialization and reports None with a reason.
                if (string.IsNullOrWhiteSpace(setting.User) || string.IsNullOrWhiteSpace(setting.Server))
                {
                    LastStatus = SipStatus.None;
                    Task.Factory.StartNew(() => NotifySipStatus(SipStatus.None, "User or server is not set"));
                    return;
                }

                _phone.Initialize();
                LastStatus = SipStatus.Initialization;
                Task.Factory.StartNew(() => NotifySipStatus(SipStatus.Initialization, "Initialization"));
            }
            catch (Exception ex)
            {
                // A failure in Initialize is reported as InitializedError but LastStatus is not
                // changed, so it keeps the value it had before the try.
                Task.Factory.StartNew(() => NotifySipStatus(SipStatus.InitializedError, ex.ToString()));
            }
        }

        /// <summary>
        /// Returns at once while initializing or initialized, the same guard Login uses. In any
        /// other state it unregisters, resets every line and reports None.
        /// </summary>
        public void Shutdown()
        {
            if (LastStatus == SipStatus.Initialized)
                return;
            if (LastStatus == SipStatus.Initialization)
                return;

            _ShutDownCommon();
            foreach (LineInfo line in _lines.ToArray())
            {
                _resetLine(line.Index);
            }
            LastStatus = SipStatus.None;
            System.Threading.Thread.Sleep(50);
            Task.Factory.StartNew(() => NotifySipStatus(SipStatus.None, "Shutdown"));
        }

        #endregion Login/Logout

        #region Contact

        /// <summary>
        /// Plays on the line held in CurrentLine, but the SDK call itself takes no line id.
        /// OnPlayStart is queued before playback is asked for.
        /// </summary>
        public void PlayFile(SoundFileInfo sound)
        {
            var line = GetLine(CurrentLine);
            if (line == null)
                return;

            if (sound == null)
                return;

            line.SetSound(sound);
            Task.Factory.StartNew(() => NotifyOnPlayStart(line, sound));
            _phone.PlayFile(sound.Path);
        }

        /// <summary>
        /// Same as the other overload but on an explicit line id, which is passed both to GetLine
        /// and to the SDK.
        /// </summary>
        public void PlayFile(SoundFileInfo sound, int line_id)
        {
            var line = GetLine(line_id);
            if (line == null)
                return;

            if (sound == null)
                return;

            line.SetSound(sound);
            Task.Factory.StartNew(() => NotifyOnPlayStart(line, sound));
            _phone.PlayFileLine(sound.Path, line_id);
        }

        /// <summary>
        /// Has an empty body, so it neither plays nor queues anything.
        /// </summary>
        public void PlayFileAdd(SoundFileInfo sound, int line_id) { /*нет возможности*/ }

        /// <summary>
        /// Any exception from the SDK, including one thrown because no phone exists yet, is
        /// swallowed.
        /// </summary>
        public void PlayStop()
        {
            try
            {
                _phone.StopPlayback();
            }
            catch
            {
            }
        }

        public void PlayStop(int line_id)
        {
            try
            {
                _phone.StopPlaybackLine(line_id);
            }
            catch
            {
            }
        }

        #endregion Contact

        #region Calling
        /// <summary>
        /// Answers only when registered, and all errors are swallowed, so the caller cannot tell
        /// whether anything happened.
        /// </summary>
        public void Answer()
        {
            try
            {
                if (LastStatus == SipStatus.Registered)
                    _phone.AnswerCall();
            }
            catch
            {
            }
        }

        public void Answer(int line_id)
        {
            try
            {
                if (LastStatus == SipStatus.Registered)
                    _phone.AnswerCallLine(line_id);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false when not registered, when the number does not parse, when no line is free,
        /// or on any exception. True means only that dialing was started on the chosen line.
        /// </summary>
        public bool Call(string phone, object tag = null)
        {
            try
            {
                lock (_syncObj)
                {
                    if (LastStatus == SipStatus.Registered)
                    {
                        var line = GetFreeLine();
                        var dest = DestinationInfo.Parse(phone);
                        if (dest == null)
                            return false;

                        if (line == null || line.Status != LineStatus.Free)
                            return false;

                        line.Tag = tag;
                        line.Status = LineStatus.Dial;
                        line.Destination = dest;
                        // OnOutgoingCall is queued before the SDK starts the call, so handlers may
                        // run before or after StartCallExLine returns.
                        Task.Factory.StartNew(() => NotifyOnOutgoingCall(line, dest));
                        _phone.StartCallExLine(line.Index, phone, string.Empty);
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Like Call(string, object) but on a given line, which must exist and be Free.
        /// </summary>
        public bool Call(string phone, int line_id, object tag = null)
        {
            try
            {
                lock (_syncObj)
                {
                    if (LastStatus == SipStatus.Registered)
                    {
                        var line = GetLine(line_id);
                        var dest = DestinationInfo.Parse(phone);
                        if (dest == null)
                            return false;

                        if (line == null || line.Status != LineStatus.Free)
                            return false;

                        line.Tag = tag;
                        line.Status = LineStatus.Dial;
                        line.Destination = dest;
                        Task.Factory.StartNew(() => NotifyOnOutgoingCall(line, dest));
                        _phone.StartCallExLine(line.Index, phone, string.Empty);
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Hangs up only a line that is not Free. The line is reset later, when the SDK reports the
        /// cleared call.
        /// </summary>
        public void EndCall()
        {
            try
            {
                if (LastStatus == SipStatus.Registered)
                {
                    var line = GetLine(CurrentLine);
                    if (line != null && line.Status != LineStatus.Free)
                        _phone.HangUpCallLine(line.Index);
                }
            }
            catch
            {
            }
        }

        public void EndCall(int line_id)
        {
            try
            {
                if (LastStatus == SipStatus.Registered)
                {
                    var line = GetLine(line_id);
                    if (line != null && line.Status != LineStatus.Free)
                        _phone.HangUpCallLine(line.Index);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks the SDK whether the line is in use. If the SDK reports it unused while the wrapper
        /// still has it as busy, the wrapper line is reset before its status is read.
        /// </summary>
        public bool IsLineOccupied(int line_id)
        {
            try
            {
                var line = GetLine(line_id);
                if (line == null)
                    return false;

                if (_phone.IsLineOccupied(line.Index) == 0 && line.Status != LineStatus.Free)
                    _resetLine(line_id);

                return line.Status == LineStatus.Free;
            }
            catch
            {
                return false;
            }
        }
        #endregion ControlCalls

        #region Transfer

        public void TransferCall(string destination)
        {
            try
            {
                _phone.TransferCall(destination);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The transfer is asked for at once. One second later a pool task raises OnTransferred and
        /// hangs up the line if it is still not Free.
        /// </summary>
        public void TransferCall(string destination, int line_id)
        {
            try
            {
                var line = GetLine(line_id);
                var dest = DestinationInfo.Parse(destination);
                _phone.TransferCallLine(line_id, destination);
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(1000);
                    NotifyOnTransferred(line, dest);
                    if (line.Status != LineStatus.Free)
                        EndCall(line.Index);
                });
            }
            catch
            {
            }
        }

        #endregion Transfer

        #region Current Line

        /// <summary>
        /// Only asks the SDK to switch. CurrentLine changes when the SDK reports the switch through
        /// _phone_OnLineSwiched.
        /// </summary>
        public void SetCurrentLine(int index)
        {            
            try
            {
                _phone.SetCurrentLine(index);                    
            }
            catch
            {                
            }
        }       
        #endregion Current Line

        #region Filter

        /// <summary>
        /// Passes the value straight to the filter's TimeFilter, which then applies to digits
        /// received afterwards.
        /// </summary>
        public void SetDtmfFilter(int value)
        {
            _dtmf_filter.TimeFilter = value;
        }

        #endregion Filter

        /// <summary>
        /// True when any line that is not Free has a remote address matching the phone string.
        /// False otherwise or on any exception.
        /// </summary>
        public bool IsPhoneServed(string phone)
        {
            try
            {
                return GetLines()
                    .Where((LineInfo o) => o.Status != LineStatus.Free)
                    .ToList()
                    .Find(o => o.HasRemoteAdress(phone)) != null;
            }
            catch
            {
                return false;
            }
        }

    }
}
