/*
 * Keeps an in-memory registry of sessions, each tying an object number to a socket handle and a
 * remote IPv4 address and port. Every read and write locks the session list itself. Internal
 * members add, refresh and remove sessions, and the public lookups hand back copied lists.
 * Refreshing stamps TimeActive with the current local time on the matching sessions.
 */
using System;
using System.Collections.Generic;

namespace EVBEBEX.Protocols
{
    public class SessionManager
    {
        /// <summary>
        /// Acts as both the session store and the lock object, and may hold several sessions with
        /// the same object number or socket.
        /// </summary>
        private List<ItemSession> _sessions;

        public int CountSession => _sessions.Count;

        internal SessionManager()
        {
            _sessions = new List<ItemSession>();
        }

        /// <summary>
        /// Adds when the object number is unseen or the socket is unseen, and returns false only
        /// when both already appear. With ("A", socket 1) stored, ("A", 2) is added, but ("A", 1)
        /// is refused.
        /// </summary>
        internal bool AddSession(string object_num, IntPtr socket_id, string ipv4, int port)
        {
            if (GetSessions(object_num).Count == 0)
            {
                lock (_sessions)
                {
                    _sessions.Add(new ItemSession(object_num, socket_id, ipv4, port));
                }
                return true;
            }

            if (GetSessions(socket_id).Count == 0)
            {
                lock (_sessions)
                {
                    _sessions.Add(new ItemSession(object_num, socket_id, ipv4, port));
                }
                return true;
            }

            return false;
        }

        internal void RemoveSessionsByObjectNumber(string object_num)
        {
            lock (_sessions)
            {
                _sessions.RemoveAll(e => e.ObjectNumber.Equals(object_num));
            }
        }

        internal void RemoveSessionsBySocketId(IntPtr socket_id)
        {
            lock (_sessions)
            {
                _sessions.RemoveAll(e => e.SocketID == socket_id);
            }
        }

        /// <summary>
        /// Only sessions that match both the object number and the socket are refreshed;
        /// RefreshSocketSessions below matches on the socket alone.
        /// </summary>
        internal void RefreshMatchingSessions(IntPtr socket_id, string object_num)
        {
            lock (_sessions)
            {
                var sessions = _sessions.ToArray();

                foreach (var item in sessions)
                {
                    if (item.ObjectNumber.Equals(object_num) && socket_id.Equals(item.SocketID))
                    {
                        item.TimeActive = DateTime.Now;
                    }
                }
            }
        }

        internal void RefreshSocketSessions(IntPtr socket_id)
        {
            lock (_sessions)
            {
                var sessions = _sessions.ToArray();

                foreach (var item in sessions)
                {
                    if (socket_id.Equals(item.SocketID))
                    {
                        item.TimeActive = DateTime.Now;
                    }
                }
            }
        }

        public List<ItemSession> GetSessions(string object_num)
        {
            var list = new List<ItemSession>();

            lock (_sessions)
            {
                // FindAll builds a new list, so later adds and removes do not change what the
                // caller holds.
                list = _sessions.FindAll(e => e.ObjectNumber.Equals(object_num));
            }

            return list;
        }

        public List<ItemSession> GetSessions(IntPtr socket_id)
        {
            var list = new List<ItemSession>();

            lock (_sessions)
            {
                list = _sessions.FindAll(e => e.SocketID.Equals(socket_id));
            }

            return list;
        }

        public IReadOnlyList<ItemSession> GetSessions()
        {
            IReadOnlyList<ItemSession> list;

            lock (_sessions)
            {
                // A copy is wrapped under the lock, so later adds and removes do not show through
                // it.
                list = new List<ItemSession>(_sessions).AsReadOnly();
            }

            return list;
        }
    }
}
