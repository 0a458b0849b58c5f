/*
 * Holds SIP account settings with a primary and a backup server, reads a sound file's length
 * through the Windows MCI string interface, and filters repeated tones per line. Callers can swap
 * to the backup server with ChangeServer and check IsClear before using the settings. ToneFilter
 * keeps the last accepted tone and its time stamp for each line index in a concurrent dictionary,
 * and every call for that line reads and replaces that entry.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace SIPWrap
{
    public partial class SipConfig
    {
        public String Server { get; set; } //Server SIP yang diatur
        public int Port { get; set; }
        public String Server2 { get; set; } //Server SIP cadangan
        public int Port2 { get; set; }
        public String OutboundServer { get; set; } //Server Outbound
        public String User { get; set; } //Alamat UserSIP
        public String Password { get; set; }  //Password SIP
        public String AuthId { get; set; } //Auth ID SIP
        public Boolean HoldResponse { get; set; } //Send ACK Hold Reinvite
        public int HoldTimeout { get; set; } //TimeOut Hold Reinvite
        public String UserAgent { get; set; }
        public int RegExpire { get; set; } //Registration Expire Time

        public String ActivePlaybackDevice { get; set; }
        public String RingerDevice { get; set; }
        public String LogPath { get; set; }

        /// <summary>
        /// Swaps the server and port with the backup pair only when both host names are non-blank,
        /// so calling it twice returns to the first server.
        /// </summary>
        public void ChangeServer()
        {
            String serverDummy;
            int portDummy;

            if (!String.IsNullOrWhiteSpace(Server) &&
                !String.IsNullOrWhiteSpace(Server2))
            {
                serverDummy = Server.ToString();
                Server = Server2.ToString();
                Server2 = serverDummy;

                portDummy = Port;
                Port = Port2;
                Port2 = portDummy;

            }
        }

        /// <summary>
        /// True when any of Server, User or Password is null, empty or whitespace, meaning a
        /// required account value is missing.
        /// </summary>
        public bool IsClear
        {
            get
            {
                return String.IsNullOrWhiteSpace(Server) ||
                    String.IsNullOrWhiteSpace(User) ||
                    String.IsNullOrWhiteSpace(Password);
            }
        }

        /// <summary>
        /// Both ports start at 5060, the hold timeout at 2000 and the registration expiry at 3600,
        /// and strings start empty rather than null.
        /// </summary>
        public SipConfig()
        {
            Server = String.Empty;
            Port = 5060;
            Server2 = String.Empty;
            Port2 = 5060;
            OutboundServer = String.Empty;
            User = String.Empty;
            Password = String.Empty;
            AuthId = String.Empty;
            UserAgent = String.Empty;
            HoldResponse = false;
            HoldTimeout = 2000;
            RegExpire = 3600;
            LogPath = String.Empty;
            ActivePlaybackDevice = default_device;
            RingerDevice = default_device;
        }
    }

    public class SoundFileInfo
    {
        public String Tag { get; set; }
        public String Path { get; set; }
        public int Duration { get; private set; }

        public SoundFileInfo()
        {
            Tag = String.Empty;
            Path = String.Empty;
        }

        /// <summary>
        /// Duration is measured once here, and the parameterless constructor leaves it at 0.
        /// </summary>
        public SoundFileInfo(String file, String tag = "")
        {
            Tag = tag;
            Path = @file;
            Duration = GetSoundLength(file);
        }

        [DllImport("winmm.dll")]
        private static extern uint mciSendString
           (string command,
           System.Text.StringBuilder returnValue,
           int returnLength,
           IntPtr winHandle);

        /// <summary>
        /// Opens the file under the alias "wave", asks for its length, parses the reply and closes
        /// the alias, returning 0 if the reply does not parse.
        /// </summary>
        public static int GetSoundLength(String fileName)
        {
            int lengthInSecs = 0;

            // The name is wrapped in double quotes in the open command, so a name containing a
            // quote returns 0 without calling MCI.
            if (fileName != null && fileName.Contains("\""))
                return lengthInSecs;

            System.Text.StringBuilder lengthBuf = new System.Text.StringBuilder(32);

            mciSendString(string.Format("open \"{0}\" type waveaudio alias wave", fileName), null, 0, IntPtr.Zero);
            mciSendString("status wave length", lengthBuf, lengthBuf.Capacity, IntPtr.Zero);

            int.TryParse(lengthBuf.ToString(), out lengthInSecs);

            mciSendString("close wave", null, 0, IntPtr.Zero);

            return lengthInSecs;
        }
    }

    public class ToneFilter
    {
        public int TimeFilter { get; set; }

        /// <summary>
        /// Maps a line index to its last accepted tone and the milliseconds since midnight when
        /// that tone was accepted.
        /// </summary>
        ConcurrentDictionary<int, Tuple<String, double>> LastTone;

        public ToneFilter()
        {
            TimeFilter = 500;

            LastTone = new ConcurrentDictionary<int, Tuple<string, double>>();
        }

        /// <returns>Include?</returns>
        public bool TryInput(int line_ind, String tone)
        {
            // A tone is accepted when the line has none stored, when it differs from the stored
            // tone, or when the same tone arrives at least TimeFilter ms later. With TimeFilter
            // 500 and "5" accepted at 1000 ms, "5" at 1300 is rejected and the stamp stays at
            // 1000, so "5" at 1600 is accepted.
            Tuple<String, double> lt = null, nw;
            DateTime TODNow = DateTime.Now;
            nw = new Tuple<string, double>(tone, TODNow.TimeOfDay.TotalMilliseconds);

            if (LastTone.TryGetValue(line_ind, out lt))
            {
                if (lt.Item1.Equals(tone))
                {
                    if (DateTime.Now.TimeOfDay.TotalMilliseconds - lt.Item2 >= TimeFilter)
                        return LastTone.TryUpdate(line_ind, nw, lt);
                    else return false;
                }
                else return LastTone.TryUpdate(line_ind, nw, lt);
            }
            else return LastTone.TryAdd(line_ind, nw);
        }

        /// <summary>
        /// Forgets the line's last tone, so its next tone is accepted.
        /// </summary>
        public void Remove(int line_ind)
        {
            Tuple<String, double> saved;
            LastTone.TryRemove(line_ind, out saved);
        }

        public void Clear()
        {
            LastTone.Clear();
        }
    }
}
