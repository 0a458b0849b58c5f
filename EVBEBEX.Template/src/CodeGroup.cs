namespace EVBEBEX.Template
{
	/// <summary>
	/// A group of event codes (a template). A group with a GUID is built in and carries a Version;
	/// a group without one is a user template.
	/// </summary>
	public class CodeGroup
	{
		private int _groupIndex;
		private string _name;
		private string _guid;
		private int _version;

		public virtual int Index
		{
			get { return _groupIndex; }
			set { _groupIndex = value; }
		}

		public virtual string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public virtual string GUID
		{
			get { return _guid; }
			set { _guid = value; }
		}

		public virtual int Version
		{
			get { return _version; }
			set { _version = value; }
		}

		public CodeGroup()
		{
			_groupIndex = -1;
			_name = string.Empty;
			_guid = string.Empty;
		}

		/// <summary>
		/// Index is not copied, so the target keeps its own position.
		/// </summary>
		public virtual void Copy(CodeGroup value)
		{
			Name = value.Name;
			GUID = value.GUID;
			Version = value.Version;
		}
	}
}
