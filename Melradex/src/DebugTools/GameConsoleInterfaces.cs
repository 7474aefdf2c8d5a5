using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Melradex.DebugTools
{
	/// <summary>
	/// Defines a callback for a debug command that gets executed.
	/// </summary>
	/// <param name="host">Reference to the debug host. This object exposes numerous features of the console, such as Echo methods.</param>
	/// <param name="command">The command that is being executed.</param>
	/// <param name="arguments">List of arguments for the command. Arguments are determined by splitting the 'arguments' string. Quoted strings in the arguments string will not be split, but will have their quotes stripped.
	/// **** Note that you should not hold a reference to this parameter after the call completes as it is re-used ****</param>
	public delegate void DebugCommandExecute(IDebugCommandHost host, string command, IList<string> arguments);

	/// <summary>
	/// Base interface that only exposes the ability to echo a listener to something. Whether or not there is a line-feed is not mandated.
	/// </summary>
	public interface IDebugEchoListener
	{
		/// <summary>
		/// messageType tells the listener whether the text is a standard message, a warning or an
		/// error.
		/// </summary>
		void Echo(DebugCommandMessage messageType, string text);
	}

	/// <summary>
	/// The host is itself both an echo listener and an executioner, so it can be passed wherever
	/// either one is expected.
	/// </summary>
	public interface IDebugCommandHost : IDebugEchoListener, IDebugCommandExecutioner
	{
		/// <summary>
		/// Registers the specified command and the code that executes it.
		/// </summary>
		/// <param name="command">The command to register.</param>
		/// <param name="description">A human-readable description of the command.</param>
		/// <param name="callback">The callback function that should be executed when the command is executed.</param>
		void RegisterCommand(string command, string description, DebugCommandExecute callback);



		/// <summary>
		/// Unregister a command that had been previously registered.
		/// </summary>
		/// <param name="command">The command to unregister.</param>
		void UnregisterCommand(string command);



		/// <summary>
		/// Adds a line of text to the output history.
		/// </summary>
		/// <param name="text">The text to echo to the output area.</param>
		void Echo(string text);

		/// <summary>
		/// Adds a line of text used to signal a warning to the output history.
		/// </summary>
		/// <param name="text">The text to echo to the output area.</param>
		void EchoWarning(string text);

		/// <summary>
		/// Adds a line of text used to signal an error to the output history.
		/// </summary>
		/// <param name="text">The text to echo to the output area.</param>
		void EchoError(string text);

		/// <summary>
		/// Register an object as a listener to all Echo operations (called automatically when adding/removing console components).
		/// </summary>
		/// <param name="listener">The listener to register.</param>
		void RegisterEchoListener(IDebugEchoListener listener);


		/// <summary>
		/// Unregister an existing echo listener.
		/// </summary>
		/// <param name="listener">The listener to unregister.</param>
		void UnregisterEchoListener(IDebugEchoListener listener);



		/// <summary>
		/// Pushes an interface onto a stack of interfaces supported by the host.
		/// </summary>
		/// <param name="executioner">The new interface to push onto the stack.</param>
		void PushExecutioner(IDebugCommandExecutioner executioner);

		/// <summary>
		/// Pops the top interface from the stack of interfaces supported by the host.
		/// </summary>
		void PopExecutioner();
	}

	/// <summary>
	/// The command arrives as one string. Any split into command and arguments happens after this
	/// call.
	/// </summary>
	public interface IDebugCommandExecutioner
	{
		void ExecuteCommand(string command);
	}
}
