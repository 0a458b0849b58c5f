using EVBEBEX.Template.Enums;

namespace EVBEBEX.Template
{
	/// <summary>
	/// Defines code item of template
	/// </summary>
	public class CodeItem
	{
		/// <summary>
		/// Index, group index, section and zone start at -1 in both constructors, so -1 means "not
		/// assigned" rather than the first position.
		/// </summary>
		private int _codeIndex;
		private int _codeGroupIndex;
		private string _code;
		private EventType _typeOfEvent;
		private string _description;
		private int _defaultSection;
		private int _defaultZone;

		/// <summary>
		/// Gets/Sets position of code in template file
		/// </summary>
		public virtual int Index
		{
			get { return _codeIndex; }
			set { _codeIndex = value; }
		}

		/// <summary>
		/// Gets/Sets index of group the code belongs to
		/// </summary>
		public virtual int GroupIndex
		{
			get { return _codeGroupIndex; }
			set { _codeGroupIndex = value; }
		}

		/// <summary>
		/// Gets/Sets Code
		/// </summary>
		public virtual string Code
		{
			get { return _code; }
			set { _code = value; }
		}

		/// <summary>
		/// Gets/Sets event type of code
		/// </summary>
		public EventType Type
		{
			// Type and TypeOfEvent share one field; an override of TypeOfEvent also changes what
			// Type and CategoryOfEvent see.
			get { return TypeOfEvent; }
			set { TypeOfEvent = value; }
		}

		/// <summary>
		/// Gets/Sets event type of code
		/// </summary>
		public virtual EventType TypeOfEvent
		{
			get { return _typeOfEvent; }
			set { _typeOfEvent = value; }
		}

		/// <summary>
		/// Gets category of event
		/// </summary>
		public virtual CategoryType CategoryOfEvent
		{
			// Computed on every read from the current event type and never stored, so it cannot
			// drift from Type.
			get { return TypeGrouper.GetGroup(Type); }
		}

		/// <summary>
		/// Gets/Sets description of code
		/// </summary>
		public virtual string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Gets/Sets index of default section (in displayed zone)
		/// </summary>
		public virtual int DefaultSection
		{
			get { return _defaultSection; }
			set { _defaultSection = value; }
		}

		/// <summary>
		/// Gets/Sets index of default zone
		/// </summary>
		public virtual int DefaultZone
		{
			get { return _defaultZone; }
			set { _defaultZone = value; }
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public CodeItem()
		{
			_codeIndex = -1;
			_codeGroupIndex = -1;
			_code = string.Empty;
			_description = string.Empty;
			_defaultSection = -1;
			_defaultZone = -1;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="group_index">GroupIndex</param>
		/// <param name="code">Code</param>
		/// <param name="type">Type</param>
		/// <param name="description">Description</param>
		/// <param name="def_section">DefaultSection</param>
		/// <param name="def_zone">DefaultZone</param>
		public CodeItem(int group_index, string code, EventType type, string description, int def_section, int def_zone)
		{
			// Defaults are set first so any field the setters below leave untouched still holds
			// the same values as the default constructor.
			_codeIndex = -1;
			_codeGroupIndex = -1;
			_code = string.Empty;
			_description = string.Empty;
			_defaultSection = -1;
			_defaultZone = -1;
			// Assigned through the virtual setters, so a derived class's overrides run here,
			// before its own constructor body has executed.
			GroupIndex = group_index;
			Code = code;
			Type = type;
			Description = description;
			DefaultSection = def_section;
			DefaultZone = def_zone;
		}

		/// <summary>
		/// Copy from another class to this
		/// </summary>
		/// <param name="value">Value to be copied</param>
		public virtual void Copy(CodeItem value)
		{
			// Index and GroupIndex are not copied, so the target keeps its own position and group;
			// only the code's content is taken over.
			Code = value.Code;
			TypeOfEvent = value.TypeOfEvent;
			Description = value.Description;
			DefaultSection = value.DefaultSection;
			DefaultZone = value.DefaultZone;
		}
	}
}
