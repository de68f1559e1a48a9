/*
 * Attribute carrying a controller name, fixed when the attribute is constructed.
 */
using System;

namespace GARLEZO.Basic.Services.WebSockets
{
	public class ControllerAttribute : Attribute
	{
		/// <summary>
		/// Only the constructor sets this, storing the argument unchanged, null included.
		/// </summary>
		public string ControllerName { get; private set; }
		public ControllerAttribute(string controller)
		{
			this.ControllerName = controller;
		}
	}

}
