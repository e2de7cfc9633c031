// Part of the stand-in for Visual Studio, which cannot run here: the Output window, whose panes
// print what is written to them as "[<pane name>] <text>".
using System.IO;
using EnvDTE;

namespace VisualStudio
{
	/// <summary>The Output window, found in the host's windows, and its collection of panes</summary>
	public class OutputWindowStandIn
	{
		readonly TextWriter	_out;

		public OutputWindowStandIn(TextWriter output)
		{
			_out	=	output;
		}

		/// <summary>Gives the window of the given kind: the Output window is the only one</summary>
		public OutputWindowStandIn Item(object kind)
		{
			return this;
		}

		public object Object
		{
			get { return Adapter.As<OutputWindow>(this); }
		}

		public OutputWindowStandIn OutputWindowPanes
		{
			get { return this; }
		}

		public OutputPane Add(string name)
		{
			return new OutputPane(name, _out);
		}
	}

	/// <summary>A named pane of the Output window</summary>
	public class OutputPane
	{
		readonly string		_name;
		readonly TextWriter	_out;

		public OutputPane(string name, TextWriter output)
		{
			_name	=	name;
			_out	=	output;
		}

		public void OutputString(string text)
		{
			_out.Write("[" + _name + "] " + text);
		}
	}
}
