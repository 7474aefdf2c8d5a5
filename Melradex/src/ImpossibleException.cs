using System;

namespace Melradex
{
	/// <summary>
	/// Thrown where the code's own rules say execution cannot get.
	/// </summary>
	public class ImpossibleException : Exception
	{
		public ImpossibleException() : base("This cannot happen.") { }
	}
}
