using System;
using System.Collections;
using EnvDTE;

namespace CodeProject.VsNetAddins.GoBackAddin
{
	#region PositionManager class

	/// <summary>Manages the locations within the Visual Studio.NET documents as the cursor is moved around throughout the editors</summary>
	public class PositionManager
	{
		#region Constructors
		/// <summary>Prevents use of the default constructor</summary>
		private PositionManager()
		{
		}
		
		/// <summary> ctor </summary>
		/// <param name="vsNet">Handle to the Visual Studio.Net DTE object</param>
		public PositionManager(_DTE vsNet)
		{
			_vsNet	=	vsNet;
			// The stack is the only store of recorded positions; its top is the most recent
			// departure point.
			_positionStack	=	new Stack();
		}
		#endregion Constructors

		#region Public properties

		/// <summary>Determines if we can jump to the previous position</summary>
		public bool CanGoToPreviousPosition
		{
			get { return ( null != _positionStack && _positionStack.Count > 0 ); }
		}
		
		public bool CanJumpToPosition
		{
			// The chooser is enabled only with two or more entries; a single entry is served by
			// Previous Location.
			get { return ( null != _positionStack && _positionStack.Count > 1 ); }
		}

		/// <summary>Gets the DocumentPosition object on top of the stack without removing it</summary>
		public DocumentPosition LastRecordedPosition
		{
			get	
			{ 
				DocumentPosition	dp	=	null;
				if( _positionStack.Count > 0 )
				{
					dp	=	(DocumentPosition)_positionStack.Peek();
				}

				return dp; 
			}
		}
		
		/// <summary>Determines if the current position (for the active VS.Net document) differs from the cached position</summary>
		public bool PositionHasChanged
		{
			get
			{
				DocumentPosition	cached	=	GetCurrentPosition();
				// This is false when nothing was cached or the active document has no text, so
				// AfterExecute then clears the cache. Column-only moves do not count, and document
				// names compare case-sensitively.
				return ( null != _position && null != cached && ( 0 != string.Compare( _position.DocumentName, cached.DocumentName)  || _position.LineNumber != cached.LineNumber ) );
			}
		}
		
		/// <summary>Removes and returns the DocumentPosition object on top of the stack</summary>
		public DocumentPosition PreviousPosition
		{
			get	
			{ 
				DocumentPosition	dp	=	null;
				if( _positionStack.Count > 0 )
				{
					// The entry is removed whether or not the caller can still navigate to it.
					dp	=	(DocumentPosition)_positionStack.Pop();
				}

				return dp; 
			}
		}
		
		/// <summary>Gets the entire set of recorded cursor positions</summary>
		public object[] Positions
		{
			// Stack.ToArray returns the top first, so index 0 is the newest position.
			get { return _positionStack.ToArray(); }
		}
		#endregion Public properties

		#region Methods

		/// <summary>Caches the current VS.Net position for a future document tracking event</summary>
		/// <remarks>This should be paired with a call to RecordCachedPosition() to complete the operation</remarks>
		public void CacheCurrentPosition()
		{
			_position	=	GetCurrentPosition();
			// RecordCachedPosition compares this count with the current one to notice a document
			// opened by the command.
			_openedDocumentCount	=	_vsNet.Documents.Count;
		}
		
		/// <summary>Removes the cached DocumentPosition object</summary>
		public void ClearCachedPosition()
		{
			_position	=	null;
		}
		
		/// <summary>Clears the entire position cache</summary>
		public void ClearRecordedPositions()
		{
			_positionStack.Clear();
		}

		/// <summary>Gets the open document of the given name</summary>
		/// <param name="documentName">Full path name of the document</param>
		/// <returns>The document, or null when it is not open</returns>
		public Document GetOpenDocument(string documentName)
		{
			Document	doc	=	null;
			try
			{
				// Item throws ArgumentException for a name that is not open; that becomes a null
				// return.
				doc	=	_vsNet.Documents.Item( documentName );
			}
			catch( ArgumentException )
			{
				// The collection throws for a document that is not open
			}

			return doc;
		}

		/// <summary>Removes the recorded positions from the stack down to and including the specified position</summary>
		/// <param term='desiredPosition'>The DocumentPosition object to remove down to</param>
		/// <param term='closeDocuments'>Determines whether the unmodified documents opened at the removed positions are closed</param>
		public void RemoveToPosition(DocumentPosition desiredPosition, bool closeDocuments)
		{
			DocumentPosition	curPos = null;
			// Positions are compared by reference. If desiredPosition is not in the stack, the
			// loop empties it.
			while( ( 0 < _positionStack.Count ) && ( curPos != desiredPosition ) )
			{
				curPos	=	(DocumentPosition)_positionStack.Pop();

				if( closeDocuments && 0 < curPos.OpenedDocumentName.Length )
				{
					Document d	=	GetOpenDocument( curPos.OpenedDocumentName );
					if( null != d && d.Saved )
						d.Close( vsSaveChanges.vsSaveChangesPrompt );
				}
			}
		}
		
		/// <summary>Records a cached position onto the position stack</summary>
		/// <remarks>This should only be called after CacheCurrentPosition() has been called and the position has changed</remarks>
		public void RecordCachedPosition()
		{
			// Determine if a new document is open and it has focus
			if( _openedDocumentCount != _vsNet.Documents.Count )
			{
				// When the document count changed, the now-active document is taken to be the one
				// the command opened, and it is noted on the departure position.
				DocumentPosition	newPos	=	GetCurrentPosition();
				_position.OpenedDocumentName	=	newPos.DocumentName;
			}
			// Add the previous position onto the stack
			_positionStack.Push( _position );
		}
		
		/// <summary>Adds the current position onto the tracking stack</summary>
		/// <remarks>Use of this method directly has limited value as unless you can determine that the current 
		///		position has changed it is likely that you can record the same document/position over and over.
		///		Additionally, because of how VS.Net seems to process document events on a case-by-case basis,
		///		there is no 'reliable' BeforeDocumentActivate so we cannot record a position before the document 
		///		changes.  As such this method cannot record a changed position.</remarks>
		public void RecordPosition()
		{
			DocumentPosition	cur	=	GetCurrentPosition();
			_positionStack.Push( cur );
		}
		#endregion Methods

		#region Member variables
		// Number of open documents at the time the position was cached
		private int			_openedDocumentCount	=	0;
		// The position cached by CacheCurrentPosition()
		private DocumentPosition	_position = null;
		
		// The recorded positions
		private Stack					_positionStack	= null;

		private _DTE		_vsNet	=	null;
		#endregion Member variables

		#region Helper methods
		
		/// <summary>Retrieves the active document and its associated position within that document</summary>
		/// <returns>The current VS.Net position object</returns>
		private DocumentPosition GetCurrentPosition()
		{
			DocumentPosition	result	=	null;
			Document	doc	=	_vsNet.ActiveDocument;
			// A document open in a designer yields no TextDocument, so the result stays null.
			TextDocument	td	=	null == doc ? null : (TextDocument)doc.Object( "TextDocument" );
			
			// A document open in a designer has no text document
			if( null != td )
			{
				TextSelection	ts	=	td.Selection;
				
				// TopPoint is the start of the selection whichever direction it was made in.
				result	=	new DocumentPosition( doc.FullName, ts.TopPoint.Line, ts.TopPoint.DisplayColumn);
			}
			
			return result;
		}	
		#endregion Helper methods
	}
	#endregion PositionManager class
}
