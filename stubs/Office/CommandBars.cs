// Stands in for the Office PIA (office.dll), which no registry serves: only the command bar
// members that GoBackAddin.Connect calls. The host (stubs/VisualStudio here) hands in the objects.
namespace Microsoft.Office.Core
{
	/// <summary>The host's command bars, looked up by name</summary>
	public interface CommandBars
	{
		/// <summary>Gets the command bar with the given name</summary>
		CommandBar this[object Index] { get; }
	}

	/// <summary>A command bar that a command's button is placed on</summary>
	public interface CommandBar
	{
	}
}
