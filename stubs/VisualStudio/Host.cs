// Part of the stand-in for Visual Studio, which cannot run here: the DTE that the add-in is handed,
// with its documents, and the Command window, which runs typed commands and prints where the cursor is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using CodeProject.VsNetAddins.GoBackAddin;
using EnvDTE;
using Extensibility;
using Microsoft.Office.Core;

namespace VisualStudio
{
	/// <summary>The host: loads the add-in, answers the EnvDTE _DTE and Documents members, and runs commands</summary>
	public class Host
	{
		const string	OPEN_FILE	=	"File.OpenFile";
		const string	CLOSE_FILE	=	"File.Close";
		/// File.OpenFile, File.Close and the editor's commands that move the cursor
		static readonly string[]	BUILT_IN_COMMANDS	=	{ OPEN_FILE, CLOSE_FILE, "Edit.GoToDefinition", "Edit.GoToDeclaration", "Edit.GoToReference", "Edit.GoTo",
			"Edit.GotoNextLocation", "Edit.GotoPreviousLocation", "Edit.PreviousBookmark", "Edit.NextBookmark",
			"Edit.GoToBrace", "Edit.DocumentStart", "Edit.DocumentEnd", "Edit.FindNext" };

		readonly TextWriter		_out;
		/// The open documents, the active one last
		readonly List<TextFile>	_documents		=	new List<TextFile>();
		/// The command bars by name, each with the texts of its buttons
		readonly Dictionary<string, List<string>>	_commandBars	=	new Dictionary<string, List<string>>();
		readonly CommandTable			_commands;
		readonly OutputWindowStandIn	_outputWindow;
		LoadedAddIn		_addIn;

		public Host(TextWriter output)
		{
			_out			=	output;
			_commandBars.Add("Tools", new List<string>());
			_commands		=	new CommandTable(BUILT_IN_COMMANDS);
			_outputWindow	=	new OutputWindowStandIn(output);
			DTE				=	Adapter.As<_DTE>(this);
		}

		/// <summary>The DTE handed to the add-in</summary>
		public _DTE DTE { get; private set; }

		#region _DTE and Documents members
		public TextFile ActiveDocument
		{
			get { return 0 < _documents.Count ? _documents[_documents.Count - 1] : null; }
		}

		public Host Documents { get { return this; } }
		public CommandTable Commands { get { return _commands; } }
		public CommandTable Events { get { return _commands; } }
		public OutputWindowStandIn Windows { get { return _outputWindow; } }
		public object CommandBars { get { return Adapter.As<CommandBars>(_commandBars); } }
		public int Count { get { return _documents.Count; } }

		/// <summary>Gives the open document of that name; as in Visual Studio, a name that is not open is an invalid argument</summary>
		public TextFile Item(object index)
		{
			TextFile	doc	=	_documents.Find(d => d.FullName == (string)index);
			if(null == doc)
				throw new ArgumentException("The parameter is incorrect.");
			return doc;
		}
		#endregion

		/// <summary>Loads the add-in as Visual Studio does the first time after install, and prints the buttons it placed</summary>
		public void Load()
		{
			Connect	connect	=	new Connect();
			string	progId	=	((ProgIdAttribute)Attribute.GetCustomAttribute(typeof(Connect), typeof(ProgIdAttribute))).Value;
			_addIn	=	new LoadedAddIn(progId, connect);
			Array	custom	=	new object[0];
			// Only this one OnConnection call is made; Visual Studio later connects the add-in
			// again in a startup mode.
			connect.OnConnection(DTE, ext_ConnectMode.ext_cm_UISetup, Adapter.As<AddIn>(_addIn), ref custom);
			foreach(KeyValuePair<string, List<string>> bar in _commandBars)
				if(0 < bar.Value.Count)
					_out.WriteLine(bar.Key + ": " + string.Join(" | ", bar.Value));
		}

		/// <summary>Unloads the add-in as at the host's shutdown</summary>
		public void Unload()
		{
			// OnBeginShutdown is not called first, unlike Visual Studio at shutdown.
			Array	custom	=	new object[0];
			((IDTExtensibility2)_addIn.Object).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		}

		/// <summary>Runs a line typed in the Command window, then prints the active document, cursor and number of open documents</summary>
		public void Run(string line)
		{
			List<string>	words	=	new List<string>();
			foreach(Match m in Regex.Matches(line, "\"([^\"]*)\"|\\S+"))
				words.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Value);
			try
			{
				if(0 < words.Count)
					Execute(words[0], words.GetRange(1, words.Count - 1));
			}
			catch(Exception ex)
			{
				_out.WriteLine(ex.Message);
			}
			TextFile	doc	=	ActiveDocument;
			_out.WriteLine("{0} ({1} open)", null == doc ? "(no document)" : doc.FullName + " [" + doc.Line + ":" + doc.DisplayColumn + "]", _documents.Count);
		}

		void Execute(string name, List<string> args)
		{
			NamedCommand	command	=	_commands.Item(name, -1);
			if(null == command)
				throw new ArgumentException("Command \"" + name + "\" is not valid.");

			if(null != command.AddIn)
			{
				IDTCommandTarget	target	=	(IDTCommandTarget)command.AddIn.Object;
				vsCommandStatus		status	=	vsCommandStatus.vsCommandStatusUnsupported;
				object	text	=	null, varIn = null, varOut = null;
				bool	handled	=	false;
				target.QueryStatus(name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
				if(0 == (status & vsCommandStatus.vsCommandStatusEnabled))
					throw new InvalidOperationException("Command \"" + name + "\" is not available.");
				target.Exec(name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			}
			else if(OPEN_FILE == name)
				Open(args[0]);
			else if(CLOSE_FILE == name)
				ActiveDocument.Close(vsSaveChanges.vsSaveChangesPrompt);
			else
				command.Execute(delegate { Navigate(args); });
		}

		/// <summary>Moves as a navigation command's arguments say: [path] line [column]</summary>
		void Navigate(List<string> args)
		{
			// Here every navigation command just moves to the place in its arguments, unlike
			// Visual Studio, where Edit.GoToDefinition and the others find the place themselves.
			int	line;
			if(0 < args.Count && !int.TryParse(args[0], out line))
			{
				Open(args[0]);
				args.RemoveAt(0);
			}
			if(0 < args.Count)
				ActiveDocument.MoveToDisplayColumn(int.Parse(args[0]), 1 < args.Count ? int.Parse(args[1]) : 1, false);
		}

		/// <summary>Opens the document, or activates it if it is open</summary>
		void Open(string path)
		{
			TextFile	doc	=	_documents.Find(d => d.FullName == path);
			if(null == doc)
				new TextFile(path, _documents);
			else
				doc.Activate();
		}
	}
}
