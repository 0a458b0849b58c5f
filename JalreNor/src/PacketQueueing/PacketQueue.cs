namespace PacketQueueing
{
	using System;
	using System.Collections.Generic;
	using EVBEBEX.Protocols;

	/// <summary>
	/// Черга пакетів шлюзу для обробки
	/// </summary>
	internal class PacketQueue
	{
		private List<ItemMainPacket> _list_packets;
		/// <summary>
		/// Counts how many times the current packet has been handed out by TakeNextPacket.
		/// </summary>
		private Int32 _count = 0;
		private ItemMainPacket _packet = null;
		private readonly Object _lock_instense;

		/// <summary>
		/// Кількість пакетів у черзі
		/// </summary>
		public Int32 PacketCount()
		{
			return this._list_packets.Count;
		}

		/// <summary>
		/// Пакет
		/// </summary>
		public ItemMainPacket GetCurrentPacket()
		{
			return this._packet;
		}

		/// <summary>
		/// Встановлює пакет
		/// </summary>
		/// <param name="packet">Packet.</param>
		public void SetCurrentPacket(ItemMainPacket packet)
		{
			this._packet = packet;
		}
			
		/// <summary>
		/// Initializes a new instance of the <see cref="PacketQueue"/> class.
		/// </summary>
		public PacketQueue()
		{
			this._list_packets = new List<ItemMainPacket>();
			this._lock_instense = new object();
		}

		/// <summary>
		/// Очищує чергу на відправку
		/// </summary>
		public void ClearPackets()
		{
			lock (this._lock_instense)
			{		
				this.SetCurrentPacket(null);
				this._list_packets.Clear();
				this._count = 0;
			}
		}

		/// <summary>
		/// Визначає наявність пакетів для опрацювання
		/// </summary>
		public Boolean HasPendingPacket()
		{
			// Reads state without the lock, so the answer can be stale by the time TakeNextPacket
			// runs.
			return (this.GetCurrentPacket() == null && this.PacketCount() > 0);
		}

		/// <summary>
		/// Витягує пакет з черги
		/// </summary>
		public ItemMainPacket TakeNextPacket()
		{

			lock (this._lock_instense)
			{
				if (this.PacketCount() > 0 && this.GetCurrentPacket() == null)
				{
					// The first hand-out of a new head packet starts the offer count at one.
					this._count = 1;

					lock (this._list_packets)
						this.SetCurrentPacket(this._list_packets[0]);
				}
				else if (this.PacketCount() > 0 && this.GetCurrentPacket() != null)
				{
					this._count += 1;

					// On the eleventh call the packet is dropped; the caller has seen it ten times
					// without calling RemoveCurrent.
					if (this._count > 10)
					{
						lock (this._list_packets)
							this._list_packets.RemoveAll(e => e.Equals(this.GetCurrentPacket()));

						this.SetCurrentPacket(null);
						this._count = 0;
					}
				}
				else if (this.PacketCount() == 0 && this.GetCurrentPacket() != null)
				{
					// The list was cleared or emptied elsewhere, so the stale current packet is
					// released.
					this._count = 0;
					this.SetCurrentPacket(null);
				}
			}


			// Returns the same packet on repeated calls until it is removed or dropped.
			return this.GetCurrentPacket();
		}

		/// <summary>
		/// Видаляє пакет
		/// </summary>
		public void RemoveCurrent()
		{
			lock (this._lock_instense)
			{				
				lock (this._list_packets)
					this._list_packets.Remove(this.GetCurrentPacket());

				this.SetCurrentPacket(null);
			}
		}

		/// <summary>
		/// Додає пакет до черги якщо його немає та унікальний
		/// </summary>
		/// <param name="packet">Packet.</param>
		public void AddIfAbsent(EVBEBEX.Protocols.ItemMainPacket packet)
		{
			lock (this._lock_instense)
			{				
				// Packets with IndexKey zero or negative are never queued, and a repeat key is
				// ignored.
				if (this._list_packets.Find(e => e.IndexKey == packet.IndexKey) == null && packet.IndexKey > 0)
				{
					this._list_packets.Add(packet);
				}
			}
		}

	}
}
