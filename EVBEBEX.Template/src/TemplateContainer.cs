using System;
using System.Collections.Generic;

using EVBEBEX.Template.Enums;

namespace EVBEBEX.Template
{
	/// <summary>
	/// Contains all template for one resource
	/// </summary>
	public class TemplateContainer
	{
		private CodeGroup _group;
		private List<CodeItem> _codes;
		private DateTime _time;

		/// <summary>
		/// Gets/Sets group of template
		/// </summary>
		public CodeGroup Group
		{
			get { return _group; }
			set { _group = value; }
		}

		/// <summary>
		/// Collection of all codes in all file
		/// </summary>
		public List<CodeItem> Codes
		{
			get { return _codes; }
			set { _codes = value; }
		}

		/// <summary>
		/// Gets/Sets time of template
		/// </summary>
		public DateTime Time
		{
			get { return _time; }
			set { _time = value; }
		}

		/// <summary>
		/// Gets name of group (null if group is null)
		/// </summary>
		internal string GetGroupName() { return Group == null ? null : Group.Name; }

		/// <summary>
		/// Gets GUID of Group of template (null if group is null)
		/// </summary>
		internal string GetGroupGuid() { return Group == null ? null : Group.GUID; }

		/// <summary>
		/// Default constructor
		/// </summary>
		public TemplateContainer()
		{
			// Time records when the container object was created, in local time, not when the
			// template file was written.
			_codes = new List<CodeItem>();
			Time = DateTime.Now;
		}

		/// <summary>
		/// Constructor with initialization
		/// </summary>
		/// <param name="group">Group for module</param>
		/// <param name="codes">Collection of codes</param>
		public TemplateContainer(CodeGroup group, List<CodeItem>codes)
		{
			// The empty list is replaced by the caller's list below; that list is held as given,
			// not copied, so later changes to it show up here, and a null argument leaves Codes
			// null.
			_codes = new List<CodeItem>();
			Time = DateTime.Now;

			Group = group;
			Codes = codes;
		}

		/// <summary>
		/// Determines, if template is user template
		/// </summary>
		/// <returns>True, if template is user template</returns>
		public bool IsUserTemplate()
		{
			// A group with a null, empty or whitespace GUID counts as user-defined. Group itself
			// must not be null here, unlike in GetGroupName and GetGroupGuid.
			return string.IsNullOrWhiteSpace(Group.GUID);
		}
	}
}
