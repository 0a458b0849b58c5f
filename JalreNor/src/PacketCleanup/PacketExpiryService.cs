using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace PacketCleanup
{
    /// <summary>Перевірка унікальности пакетів станції керування</summary>
    internal class PacketExpiryService
    {
        /// <summary>Буфер</summary>
        private List<EVBEBEX.Protocols.ItemMainPacket> buffer;
        /// <summary>Таймер</summary>
        private System.Timers.Timer timer;
        /// <summary>Час надежности</summary>
        private TimeSpan reliabilityTime;
        /// <summary>Час життя пакета в буфері, сек</summary>
        private int packetLifetime;

        /// <summary>Буфер</summary>
        private List<EVBEBEX.Protocols.ItemMainPacket> Buffer
        {
            get => buffer;
            set => buffer = value;
        }

        /// <summary>Час життя пакета в буфері, сек</summary>
        private int PacketLifetime
        {
            get => packetLifetime;
            set => packetLifetime = value;
        }

        /// <summary>Конструктор</summary>
        public PacketExpiryService()
        {
            // One-minute purge period; separate from the per-packet lifetime in seconds.
            reliabilityTime = new TimeSpan(0, 1, 0);
            // Default lifetime used only until the first AddOrRefresh call sets it.
            packetLifetime = 3;
            // буфер
            buffer = new List<EVBEBEX.Protocols.ItemMainPacket>();
            // таймер
            timer = new System.Timers.Timer();
            timer.Interval = reliabilityTime.TotalMilliseconds;
            timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
            // The timer starts at construction and is never stopped by this class.
            timer.Enabled = true;
        }

        /// <summary>Таймер спрацював</summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs args) => RemoveExpiredPackets();

        /// <summary>Скидання буферу</summary>
        public void ClearPackets()
        {
            // The list captured here is the lock object; Buffer is never reassigned, so every
            // method locks the same instance.
            var obj = Buffer;
            var lockTaken = false;

            try
            {
                Monitor.Enter(obj, ref lockTaken);
                Buffer.Clear();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj);
                }
            }
        }

        /// <summary>Обновление данных по таймеру</summary>
        public void RemoveExpiredPackets()
        {
            var obj = Buffer;
            var lockTaken = false;

            try
            {
                Monitor.Enter(obj, ref lockTaken);
                try
                {
                    // The purge runs on a thread-pool thread from the timer, so it shares the lock
                    // with AddOrRefresh.
                    Buffer.RemoveAll(new Predicate<EVBEBEX.Protocols.ItemMainPacket>(IsExpired));
                }
                catch
                {
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj);
                }
            }
        }

        /// <summary>Проанализировать пакет</summary>
        /// <returns>TRUE - пакет повторился в пределах времени жизни</returns>
        public bool AddOrRefresh(EVBEBEX.Protocols.ItemMainPacket packet, int lifetime, bool dataOnly)
        {
            // The lifetime from the latest call is also what the minute purge uses, so one caller
            // passing a short value shortens retention for every buffered packet.
            PacketLifetime = lifetime;

            var obj = Buffer;
            var lockTaken = false;
            bool result;
            try
            {
                Monitor.Enter(obj, ref lockTaken);
                // Zero lifetime turns checking off: nothing is stored or looked up and the answer
                // is always false.
                if (lifetime == 0)
                {
                    result = false;
                }
                else
                {
                    EVBEBEX.Protocols.ItemMainPacket itemMainPacket;
                    if (dataOnly)
                    {
                        itemMainPacket = Buffer.Find(x => x.EqualsData(packet));
                    }
                    else
                    {
                        itemMainPacket = Buffer.Find(x => x.EqualsDataFull(packet));
                    }

                    // The first sighting is stored as the caller's own object; later refreshes
                    // write PacketTime on that object, not on a copy.
                    if (itemMainPacket == null)
                    {
                        Buffer.Add(packet);
                        result = false;
                        return result;
                    }

                    // Repeat only if the stored copy was refreshed less than lifetime seconds ago.
                    // Either way its time is reset to now, so a packet re-sent every 2 s with
                    // lifetime 3 stays a repeat forever.
                    if (TimeUtilities.TimeHelper.SecondsSince(itemMainPacket.PacketTime) < lifetime)
                    {
                        itemMainPacket.PacketTime = DateTime.Now;
                        result = true;
                        return result;
                    }

                    // Seen before but older than the lifetime: the entry is reused with a fresh
                    // time and the packet counts as new.
                    itemMainPacket.PacketTime = DateTime.Now;
                }

                result = false;
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj);
                }
            }

            return result;
        }

        /// <summary>Пакет застарів</summary>
        private bool IsExpired(EVBEBEX.Protocols.ItemMainPacket packet) => TimeUtilities.TimeHelper.SecondsSince(packet.PacketTime) >= PacketLifetime;
    }
}
