// Part of the stand-in for Visual Studio, which cannot run here: the host's command table with the
// events of each command, and the loaded add-in, answering the EnvDTE Commands, Events, Command,
// CommandEvents and AddIn members that the add-in calls.
using System;
using System.Collections.Generic;
using EnvDTE;

namespace VisualStudio
{
	/// <summary>The commands of the host, and the events raised around each</summary>
	public class CommandTable
	{
		/// The command set that all of the stand-in's commands belong to
		const string	COMMAND_SET	=	"{5EFC7975-14BC-11CF-9B2B-00AA00573819}";

		readonly List<NamedCommand>	_commands	=	new List<NamedCommand>();

		public CommandTable(string[] builtInNames)
		{
			foreach(string name in builtInNames)
				Add(name, name, null);
		}

		public NamedCommand Item(object index, int id)
		{
			return _commands.Find(c => c.Name == (string)index);
		}

		/// <summary>Adds an add-in's command, named after the add-in's ProgID</summary>
		public NamedCommand AddNamedCommand(LoadedAddIn addIn, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextUIGuids, int disabledFlags)
		{
			return Add(addIn.ProgID + "." + name, buttonText, addIn);
		}

		public NamedCommand get_CommandEvents(string guid, int id)
		{
			return _commands.Find(c => c.Guid == guid && c.ID == id);
		}

		NamedCommand Add(string name, string buttonText, LoadedAddIn addIn)
		{
			NamedCommand	command	=	new NamedCommand(name, buttonText, COMMAND_SET, _commands.Count + 1, addIn);
			_commands.Add(command);
			return command;
		}
	}

	/// <summary>A command of the host with its events</summary>
	public class NamedCommand
	{
		readonly string	_buttonText;

		public NamedCommand(string name, string buttonText, string guid, int id, LoadedAddIn addIn)
		{
			Name		=	name;
			Guid		=	guid;
			ID			=	id;
			AddIn		=	addIn;
			_buttonText	=	buttonText;
		}

		public string Name { get; private set; }
		public string Guid { get; private set; }
		public int ID { get; private set; }
		/// <summary>The add-in that added the command, null for the host's own</summary>
		public LoadedAddIn AddIn { get; private set; }

		public event _dispCommandEvents_BeforeExecuteEventHandler	BeforeExecute;
		public event _dispCommandEvents_AfterExecuteEventHandler	AfterExecute;

		/// <summary>Places a button for the command on a command bar (Position counts from 1)</summary>
		public object AddControl(object owner, int position)
		{
			List<string>	buttons	=	(List<string>)owner;
			buttons.Insert(Math.Min(position - 1, buttons.Count), _buttonText);
			return null;
		}

		/// <summary>Runs the command's work between its BeforeExecute and AfterExecute events</summary>
		public void Execute(Action work)
		{
			bool	cancelDefault	=	false;
			if(null != BeforeExecute)
				BeforeExecute(Guid, ID, null, null, ref cancelDefault);
			work();
			if(null != AfterExecute)
				AfterExecute(Guid, ID, null, null);
		}
	}

	/// <summary>An add-in that the host has loaded</summary>
	public class LoadedAddIn
	{
		public LoadedAddIn(string progId, object addIn)
		{
			ProgID	=	progId;
			Object	=	addIn;
		}

		public string ProgID { get; private set; }
		public object Object { get; private set; }
	}
}
