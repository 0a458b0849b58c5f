namespace EVBEBEX.Template
{
	/// <summary>
	/// A code received in a group that the group does not know.
	/// </summary>
	public class CodeCatch
	{
		private int _catchIndex;
		private int _groupIndex;
		private string _code;

		public virtual int Index
		{
			get { return _catchIndex; }
			set { _catchIndex = value; }
		}

		public virtual int GroupIndex
		{
			get { return _groupIndex; }
			set { _groupIndex = value; }
		}

		public virtual string Code
		{
			get { return _code; }
			set { _code = value; }
		}

		public CodeCatch()
		{
			_catchIndex = -1;
			_groupIndex = -1;
			_code = string.Empty;
		}
	}
}
