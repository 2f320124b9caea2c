/*
 * Attributes that tag a property with a name string. StatusName and DirectName share a base that
 * holds the name and an IsChild flag, and DisplayName stands apart.
 */
using System;

namespace PeldeVia
{
	/// <summary>
	/// API RT用の属性子
	/// </summary>
	public class StatusNameBaseAttribute : Attribute
	{
		public string Name { get; private set; }

		/// <summary>
		/// False unless set by named argument. The property declarations tag nested status and user
		/// objects with IsChild = true.
		/// </summary>
		public bool IsChild { get; set; }

		public StatusNameBaseAttribute(string name)
		{
			Name = name;
		}
	}

	public sealed class StatusNameAttribute : StatusNameBaseAttribute
	{
		public StatusNameAttribute(string name)
			: base(name)
		{
		}
	}

	public sealed class DirectNameAttribute : StatusNameBaseAttribute
	{
		public DirectNameAttribute(string name)
			: base(name)
		{
		}
	}

	public sealed class DisplayNameAttribute : Attribute
	{
		public string Name { get; private set; }

		public DisplayNameAttribute(string name)
		{
			Name = name;
		}
	}
}
