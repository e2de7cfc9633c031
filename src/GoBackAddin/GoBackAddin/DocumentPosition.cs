namespace CodeProject.VsNetAddins.GoBackAddin
{
	#region DocumentPosition class

	/// <summary>Represents a book marked location in a Visual Studio.NET document including document name, line number, and column number</summary>
	public class DocumentPosition
	{
		//-----------------------------------------------------------------------
		#region Constructors
		/// <summary> ctor </summary>
		/// <param name="documentName">Full path name of the document in which the position was recorded</param>
		/// <param name="lineNumber">The line number for this position in the document</param>
		/// <param name="columnNumber">The column number for this position in the document</param>
		public DocumentPosition(string documentName, int lineNumber, int columnNumber)
		{
			// Values are stored unchecked; GetCurrentPosition supplies the full path and the
			// selection's top line and display column.
			_documentName		=	documentName;
			_lineNumber			=	lineNumber;
			_columnNumber		=	columnNumber;
		}
		#endregion Constructors
		//-----------------------------------------------------------------------

		//-----------------------------------------------------------------------
		#region Public properties

		/// <summary>Gets the cursor's column position within its document</summary>
		public int ColumnNumber
		{
			get { return _columnNumber; }
		}

		/// <summary>Gets the overall document's name in which the cursor is located</summary>
		public string DocumentName
		{
			get {	return _documentName; }
		}

		/// <summary>Gets the cursor's line number's position within its document</summary>
		public int LineNumber
		{
			get	{ return _lineNumber; }
		}

		/// <summary>Gets or sets the document that was opened at this position, this is the previous open document, not the one associated with this position</summary>
		public string OpenedDocumentName
		{
			// Callers test Length, so this must stay a string and never be set to null; empty
			// means no document was opened here.
			get	{ return _openedDocumentName; }
			set { _openedDocumentName = value; }
		}
		#endregion Public properties
		//-----------------------------------------------------------------------

		//-----------------------------------------------------------------------
		#region Member variables
		/// For more information see the ColumnNumber property
		private int		_columnNumber	=	0;
		/// For more information see the DocumentName property
		private string	_documentName	=	string.Empty;
		/// For more information see the LineNumber property
		private int		_lineNumber		=	0;
		/// <summary>
		/// Starts empty so the Length tests in MoveToPosition and RemoveToPosition need no null
		/// check.
		/// </summary>
		private string	_openedDocumentName	=	string.Empty;
		#endregion Member variables
		//-----------------------------------------------------------------------
	}
	#endregion DocumentPosition class
}
