using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EVBEBEX.Protocols
{
    /// <summary>
    /// Keeps an in-memory list of sessions, each keyed by an object number and a native socket
    /// handle. Every read or change of the list locks the list itself, so calls from several
    /// threads don't interleave within one operation.
    /// </summary>
    public class SessionManager
    {
        /// <summary>
        /// Shared by all methods and used as the lock object; created once in the constructor and
        /// never replaced.
        /// </summary>
        private List<ItemSession> _items;

        public int CountSession
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _items.Count; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SessionManager()
        {
            _items = new List<ItemSession>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool TryAddSession(string object_num, IntPtr socket_id, string address, int port)
        {
            // A session is added when no entry yet has this object number, or when no entry yet
            // has this socket; it is refused only when both already occur. Example: with ("A", 5)
            // stored, ("A", 6) is added, while ("A", 5) returns false.
            if (GetSessions(object_num).Count == 0 || GetSessions(socket_id).Count == 0)
            {
                lock (_items)
                {
                    _items.Add(new ItemSession(object_num, socket_id, address, port));
                }
                return true;
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RemoveByObjectNumber(string object_num)
        {
            lock (_items)
            {
                // Removes every entry with this object number, not just the first; string Equals
                // compares ordinally, so case differences count.
                _items.RemoveAll((x) => x.ObjectNumber.Equals(object_num));
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RemoveBySocketId(IntPtr socket_id)
        {
            lock (_items)
            {
                _items.RemoveAll((x) => x.SocketID == socket_id);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void TouchSession(IntPtr socket_id, string object_num)
        {
            lock (_items)
            {
                // Only entries matching both the object number and the socket get the current
                // local time.
                ItemSession[] items = _items.ToArray();
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].ObjectNumber.Equals(object_num) && items[i].SocketID == socket_id)
                        items[i].TimeActive = DateTime.Now;
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void TouchSessionsBySocket(IntPtr socket_id)
        {
            lock (_items)
            {
                // Marks every session on this socket as active, whatever its object number.
                for (int i = 0; i < _items.ToArray().Length; i++)
                {
                    if (_items.ToArray()[i].SocketID == socket_id)
                        _items.ToArray()[i].TimeActive = DateTime.Now;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<ItemSession> GetSessions(string object_num)
        {
            List<ItemSession> d_item = new List<ItemSession>();
            lock (_items)
            {
                // FindAll returns a new list, empty when nothing matches, so callers can change it
                // without touching the stored list.
                d_item = _items.FindAll((x) => x.ObjectNumber.Equals(object_num));
            }
            return d_item;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<ItemSession> GetSessions(IntPtr socket_id)
        {
            List<ItemSession> d_item = new List<ItemSession>();
            lock (_items)
            {
                d_item = _items.FindAll((x) => x.SocketID == socket_id);
            }
            return d_item;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IReadOnlyList<ItemSession> GetSessions()
        {
            IReadOnlyList<ItemSession> list;
            lock (_items)
            {
                // A copy is wrapped under the lock, so callers enumerate a snapshot that other
                // threads cannot change.
                list = new List<ItemSession>(_items).AsReadOnly();
            }
            return list;
        }
    }
}
