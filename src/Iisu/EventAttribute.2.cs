using System;

namespace Iisu {
	/// <summary>
	/// Attaches an event name to a member, read back through Name.
	/// </summary>
	public class EventAttribute : Attribute
	{
		public EventAttribute(string name)
		{ 
			this.Name = name; 
		}

		public string Name {get; set;}
	}
}
