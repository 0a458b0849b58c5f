/*
 * Holds the mutable state of one call line: its status, connection, destination, queued sound and
 * collected DTMF tones. Tone and sound updates go through syncRoot, so concurrent callers see
 * Sound and PlayFile change together. Dispose returns the object to its free state rather than
 * releasing resources, so the same instance can be reused.
 */
using System;
using SIPWrap.Enum;

namespace SIPWrap
{
    public class LineInfo : IDisposable
    {
        private int index;
        public int Index
        {
            get { return index; }
            internal set { index = value; }
        }

        private object tag;
        public object Tag
        {
            get { return tag; }
            internal set { tag = value; }
        }

        private int connectionId;
        public int ConnectionId
        {
            get { return connectionId; }
            internal set { connectionId = value; }
        }

        private LineStatus status;
        public LineStatus Status
        {
            get { return status; }
            internal set { status = value; }
        }

        private bool playFile;
        public bool PlayFile
        {
            get { return playFile; }
            internal set { playFile = value; }
        }


        private SoundFileInfo sound;
        public SoundFileInfo Sound
        {
            get { return sound; }
            internal set { sound = value; }
        }

        private string inputDtmf;
        public string InputDtmf
        {
            get { return inputDtmf; }
            internal set { inputDtmf = value; }
        }

        private DestinationInfo destination;
        public DestinationInfo Destination
        {
            get { return destination; }
            internal set { destination = value; }
        }

        /// <summary>
        /// Created in the constructor; every locked method depends on it being non-null.
        /// </summary>
        private object syncRoot;

        public void ClearDtmf()
        {
            lock (syncRoot)
                InputDtmf = string.Empty;
        }

        internal void AppendDtmf(string tones)
        {
            lock (syncRoot)
                InputDtmf += tones;
        }

        /// <summary>
        /// A null sound clears playback; otherwise PlayFile is set so the sound is flagged for
        /// playing.
        /// </summary>
        internal void SetSound(SoundFileInfo sound)
        {
            lock (syncRoot)
            {
                if(sound == null)
                {
                    Sound = null;
                    PlayFile = false;
                    return;
                }

                Sound = sound;
                PlayFile = true;
            }
        }

        /// <summary>
        /// Matches either the normalized phone number or the raw destination string, so callers can
        /// pass either form; a line without a destination never matches.
        /// </summary>
        internal bool IsDestination(string destination)
        {
            if (Destination == null)
                return false;

            return Destination.Phone.Equals(destination) || Destination.Value.Equals(destination);
        }

        public void Dispose()
        {
            // Sound and PlayFile change together under the lock, as in SetSound.
            lock (syncRoot)
            {
                Status = LineStatus.Free;
                ConnectionId = -1;
                Sound = null;
                InputDtmf = null;
                // Monitor locks are reentrant, so calling ClearDtmf while holding syncRoot does
                // not block; InputDtmf ends up empty, not null.
                ClearDtmf();
                Destination = null;
                PlayFile = false;
            }
        }

        public LineInfo()
        {
            // Index and ConnectionId start at -1, the same value Dispose restores for the
            // connection.
            Index = -1;
            ConnectionId = -1;
            InputDtmf = string.Empty;
            syncRoot = new object();
        }
    }
}
