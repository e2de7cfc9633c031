using System;
using System.Runtime.InteropServices;

using Extensibility;
using EnvDTE;

using Microsoft.Office.Core;

namespace CodeProject.VsNetAddins.GoBackAddin
{

	#region Class Connect

	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("1BB94755-33D1-46D0-BEB2-66B352070A3E"), ProgId("GoBackAddin.Connect")]
	public class Connect : Extensibility.IDTExtensibility2, IDTCommandTarget
	{
		//---------------------------------------------------------------------
		#region Constructor

		/// <summary>
		///		ctor
		/// </summary>
		/// <remarks>
		///		Must be public for COM registration
		/// </remarks>
		public Connect()
		{
			// One event object per intercepted command; slot i here matches name i in
			// _interceptCommandNames when OnConnection fills the array.
			_commandEvents = new EnvDTE.CommandEvents[_interceptCommandNames.Length];
		}
		#endregion Constructor
		//---------------------------------------------------------------------

		//---------------------------------------------------------------------
		#region Member variables

		const string	COMMAND_CHOOSE_LOCATION				=	"GoBackAddin.Connect.ChooseLocation";
		const string	COMMAND_CHOOSE_LOCATION_DESCRIPTION	=	"Moves the cursor back to an earlier document location";
		const int		COMMAND_CHOOSE_LOCATION_FACEID		=	6114;
		const string	COMMAND_CHOOSE_LOCATION_SHORT_NAME	=	"ChooseLocation";
		const string	COMMAND_CHOOSE_LOCATION_TEXT		=	"Choose Location ...";
		const string	COMMAND_PREVIOUS_LOCATION			=	"GoBackAddin.Connect.PreviousLocation";
		const string	COMMAND_PREVIOUS_LOCATION_DESCRIPTION=	"Moves the cursor back to a previous document location";
		const int		COMMAND_PREVIOUS_LOCATION_FACEID	=	3847;
		const string	COMMAND_PREVIOUS_LOCATION_SHORT_NAME=	"PreviousLocation";
		const string	COMMAND_PREVIOUS_LOCATION_TEXT		=	"Previous Location";
		const string OUTPUT_PANE_NAME		=	"GoBack Add-in";
		const string FORMAT_CURRENT_POSITION = "Current position is document [line:col] {0}[{1}:{2}]";
		const string FORMAT_RETURN_TO_POSITION = "Return to position in document [line:col] {0}[{1}:{2}]";

		/// <summary>
		/// Every name must resolve through Commands.Item in OnConnection. Each one gets a
		/// BeforeExecute snapshot and an AfterExecute record of where the cursor ended up.
		/// </summary>
		readonly string[] _interceptCommandNames =
			new string[] { 
						 	 // The commands whose results we are going to intercept
						 	 "Edit.GoToDefinition",
							 "Edit.GoToDeclaration",
							 "Edit.GoToReference",	
							 "Edit.GoTo",
							 "Edit.GotoNextLocation",
							 "Edit.GotoPreviousLocation",
							 "Edit.PreviousBookmark",
							 "Edit.NextBookmark",
							 "Edit.GoToBrace",
							 "Edit.DocumentStart", 
							 "Edit.DocumentEnd",
							 "Edit.FindNext",
						 };

		/// <summary>Maintains a handle on the AddIn instance</summary>
		AddIn	_addInInstance	=	null;
		/// Command Events entry points
		EnvDTE.CommandEvents[]	_commandEvents	=	null;
		/// Handle to the output window
		OutputWindowPane _owp = null;
		/// Manages the storing and access to cursor position documents
		PositionManager				_pm	=	null;
		/// Handle to the VS.Net DTE instance
		_DTE							_vsNet	=	null;
		#endregion Member variables
		//---------------------------------------------------------------------

		//---------------------------------------------------------------------
		#region IDTCommandTarget implementation

		/// <summary>Implements the Exec method of the IDTCommandTarget interface.</summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters sent as input to the command.</param>
		/// <param term='varOut'>Parameters passed back as a result of the command.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// For any option other than DoDefault, handled stays false and the host keeps
			// processing the command.
			handled = false;
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				// Previous Location always closes skipped documents; only the dialog's check box
				// can turn this off.
				bool bCloseDocs		=	true;
				DocumentPosition	docPos	=	null;
				if( COMMAND_PREVIOUS_LOCATION == commandName )
				{
					// This pops the entry, so the stack shrinks by one even when the document is
					// no longer open and no move happens.
					docPos	=	_pm.PreviousPosition;
				}

				if( COMMAND_CHOOSE_LOCATION == commandName )
				{
					PositionDialog	pd	=	new PositionDialog();
					pd.InitializeForm( _pm );
					// Cancel and the Clear button both leave docPos null, so nothing moves.
					if( System.Windows.Forms.DialogResult.OK == pd.ShowDialog() )
					{
						docPos		=	pd.SelectedPosition;
						bCloseDocs	=	pd.CloseSkippedDocuments;
					}
				}

				// docPos is null when the stack was empty or the dialog was dismissed.
				if( docPos != null )
					MoveToPosition( docPos, bCloseDocs );

				// Handled is reported for every DoDefault call, including names neither branch
				// matched.
				handled = true;
				return;
			}
		}

		/// <summary>Implements the QueryStatus method of the IDTCommandTarget interface.</summary>
		/// <param term='commandName'>The name of the command to determine state for.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if( COMMAND_PREVIOUS_LOCATION == commandName )
				{
					// _pm is null until OnConnection runs; until then the command stays visible
					// but disabled.
					if(_pm != null && _pm.CanGoToPreviousPosition)
						status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
					else
						status = vsCommandStatus.vsCommandStatusSupported;
				}

				if( COMMAND_CHOOSE_LOCATION == commandName )
				{
					// Choose needs at least two recorded positions, while Previous needs only one.
					if(_pm != null && _pm.CanJumpToPosition)
						status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
					else
						status = vsCommandStatus.vsCommandStatusSupported;
				}
			}
		}
		#endregion IDTCommandTarget implementation
		//---------------------------------------------------------------------

		//---------------------------------------------------------------------
		#region IDTExtensibility2 implementation
		
		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			_vsNet			=	(_DTE)application;
			_addInInstance	=	(AddIn)addInInst;
			_pm				=	new PositionManager(_vsNet);

			// Named commands and their Tools bar buttons are created only during UI setup. The
			// event hooking below runs on every connection.
			if(connectMode == ext_ConnectMode.ext_cm_UISetup)
			{
				object[]	contextGUIDS	=	new object[] { };
				// The commands start out both supported and enabled; QueryStatus narrows this
				// later.
				int			disabledFlags	=	(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled;
				CommandBar	toolsBar		=	((CommandBars)_vsNet.CommandBars)["Tools"];

				Command	command	=	_vsNet.Commands.AddNamedCommand(_addInInstance, COMMAND_PREVIOUS_LOCATION_SHORT_NAME, COMMAND_PREVIOUS_LOCATION_TEXT, COMMAND_PREVIOUS_LOCATION_DESCRIPTION, true, COMMAND_PREVIOUS_LOCATION_FACEID, ref contextGUIDS, disabledFlags);
				// Previous Location goes in slot 1 of the Tools bar and Choose Location in slot 2.
				command.AddControl(toolsBar, 1);
				command	=	_vsNet.Commands.AddNamedCommand(_addInInstance, COMMAND_CHOOSE_LOCATION_SHORT_NAME, COMMAND_CHOOSE_LOCATION_TEXT, COMMAND_CHOOSE_LOCATION_DESCRIPTION, true, COMMAND_CHOOSE_LOCATION_FACEID, ref contextGUIDS, disabledFlags);
				command.AddControl(toolsBar, 2);
			}

			// Hook the events of the commands whose results we intercept
			for(int i = 0; i < _interceptCommandNames.Length; i++)
			{
				Command	command	=	_vsNet.Commands.Item(_interceptCommandNames[i], -1);
				// The event object is kept in a field so it stays referenced for as long as the
				// handlers are attached.
				_commandEvents[i]	=	_vsNet.Events.get_CommandEvents(command.Guid, command.ID);
				_commandEvents[i].BeforeExecute	+=	new _dispCommandEvents_BeforeExecuteEventHandler(BeforeExecute);
				_commandEvents[i].AfterExecute	+=	new _dispCommandEvents_AfterExecuteEventHandler(AfterExecute);
			}
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			// Detaches the same Before/After pair that OnConnection attached to each intercepted
			// command.
			foreach(EnvDTE.CommandEvents commandEvents in _commandEvents)
			{
				commandEvents.BeforeExecute	-=	new _dispCommandEvents_BeforeExecuteEventHandler(BeforeExecute);
				commandEvents.AfterExecute	-=	new _dispCommandEvents_AfterExecuteEventHandler(AfterExecute);
			}
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		public void OnBeginShutdown(ref System.Array custom)
		{
		}
		
		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		public void OnStartupComplete(ref System.Array custom)
		{
		}	
		#endregion IDTExtensibility2 implementation
		//---------------------------------------------------------------------

		//---------------------------------------------------------------------
		#region AddIn command event handler methods
		
		/// <summary>Implements the AfterExecute method hooked to the AfterExecute event for each command we are intercepting</summary>
		/// <remarks>This is called after the command has been executed</remarks>
		/// <param term='Guid'>The guid passed in from the AfterExecute event</param>
		/// <param term='ID'>The command ID passed in from the AfterExecute event</param>
		/// <param term='CustomIn'>The custom parameters for the command as input</param>
		/// <param term='CustomOut'>The command's ouput value</param>
		void AfterExecute(string Guid, int ID, object CustomIn, object CustomOut)
		{				
			// Errors go to the output pane instead of propagating into the IDE's command
			// execution.
			try
			{
				// Only a change of document or line is recorded. A move within the same line, or a
				// command that leaves the cursor in place, discards the snapshot.
				if(_pm.PositionHasChanged)
				{
					_pm.RecordCachedPosition();
				}
				else
				{
					_pm.ClearCachedPosition();
				}
			} 
			catch(Exception ex)
			{
				DisplayInOutputWindow(ex.ToString());
			}
		}
		
		/// <summary>Implements the BeforeExecute method hooked to the BeforeExecute event for each command we are intercepting</summary>
		/// <remarks>This is called before the command has been executed</remarks>
		/// <param term='Guid'>The guid passed in from the BeforeExecute event</param>
		/// <param term='ID'>The command ID passed in from the BeforeExecute event</param>
		/// <param term='CustomIn'>The custom parameters for the command as input</param>
		/// <param term='CustomOut'>The command's ouput value</param>
		/// <param term='CancelDefault'>Set to false so the command still runs</param>
		void BeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			// The intercepted command always runs; this hook only snapshots the cursor.
			CancelDefault = false;

			try
			{
				// AfterExecute compares the post-command cursor against this snapshot.
				_pm.CacheCurrentPosition();
			} 
			catch(Exception ex)
			{
				DisplayInOutputWindow(ex.ToString());
			}
		}
		#endregion AddIn command event handler methods
		//---------------------------------------------------------------------

		//---------------------------------------------------------------------
		#region Private helper methods
		
		/// <summary>Creates a pane with the given name in the output window.</summary>
		EnvDTE.OutputWindowPane CreateOutputWindow(string name)
		{
			Window w = _vsNet.Windows.Item(Constants.vsWindowKindOutput);
			OutputWindow ow = (OutputWindow)w.Object;
			return ow.OutputWindowPanes.Add(name);
		}

		/// <summary>Displays a message in the AddIn's output window</summary>
		/// <param name="message">The message to display</param>
		void DisplayInOutputWindow(string message)
		{
			// Create our output pane if necessary and display our message
			if(null == _owp)
			{
				// The pane is created on the first message and reused for every later one.
				_owp = CreateOutputWindow(OUTPUT_PANE_NAME);
			}
			_owp.OutputString(message + "\n");
		}

		void MoveToPosition(DocumentPosition position, bool closeDocument )
		{
			// If a document was opened while we were at this position,
			//	then close that document.
			if( closeDocument && 0 < position.OpenedDocumentName.Length )
			{
				Document closeDoc	=	_pm.GetOpenDocument( position.OpenedDocumentName );
				// Only unmodified documents are closed, so the prompt is not reached for unsaved
				// edits.
				if( null != closeDoc && closeDoc.Saved )
					closeDoc.Close( vsSaveChanges.vsSaveChangesPrompt );
			}

			// Activate the desired document and move there if are still valid
			Document doc = _pm.GetOpenDocument(position.DocumentName);
			// If the target document has been closed since it was recorded, the cursor stays put
			// and the position is already gone from the stack.
			if(null != doc)
			{
				doc.Activate();
				// After Activate, doc is the active document, so its selection is read through
				// ActiveDocument.
				TextSelection ts = (TextSelection)_vsNet.ActiveDocument.Selection;
				// Passing false moves the caret without extending the selection.
				ts.MoveToDisplayColumn(position.LineNumber, position.ColumnNumber,false);
			}
		}
		#endregion Private helper methods
		//---------------------------------------------------------------------
	}
	#endregion Class Connect
}
