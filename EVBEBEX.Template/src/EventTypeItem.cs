using EVBEBEX.Template.Enums;

namespace EVBEBEX.Template
{
	/// <summary>
	/// Defines event type item
	/// </summary>
	public class EventTypeItem
	{
		private int _index;
		private EventType _code;
		private string _name;
		private string _sound;

		/// <summary>
		/// Gets/Sets Index
		/// </summary>
		public virtual int Index
		{
			get { return _index; }
			set { _index = value; }
		}

		/// <summary>
		/// Gets/Sets Event type
		/// </summary>
		public virtual EventType Type
		{
			get { return _code; }
			set { _code = value; }
		}

		/// <summary>
		/// Gets/Sets Name
		/// </summary>
		public virtual string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets/Sets Default Sound 
		/// </summary>
		public virtual string Sound
		{
			get { return _sound; }
			set { _sound = value; }
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public EventTypeItem()
		{
			// -1 marks an item with no index yet; Type is left at the enum's zero value.
			_index = -1;
			_name = string.Empty;
			_sound = string.Empty;
		}
	}
}
