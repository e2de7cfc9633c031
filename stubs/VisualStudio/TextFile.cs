// Part of the stand-in for Visual Studio, which cannot run here: an open document with its cursor (a .resx one opens
// in the resource designer, which has no text), answering the EnvDTE Document, TextDocument, TextSelection and
// TextPoint members that the add-in calls.
using System;
using System.Collections.Generic;
using EnvDTE;

namespace VisualStudio
{
	/// <summary>An open document and the cursor in it</summary>
	public class TextFile
	{
		/// The kind of document that opens in a designer
		const string	DESIGNER_EXTENSION	=	".resx";

		/// The open documents, the active one last
		readonly List<TextFile>	_openDocuments;

		/// <summary>Opens a document with the cursor at 1:1</summary>
		public TextFile(string fullName, List<TextFile> openDocuments)
		{
			FullName		=	fullName;
			Saved			=	true;
			Line			=	1;
			DisplayColumn	=	1;
			_openDocuments	=	openDocuments;
			_openDocuments.Add(this);
		}

		public string FullName { get; private set; }
		public bool Saved { get; set; }
		public int Line { get; private set; }
		public int DisplayColumn { get; private set; }

		/// <summary>A failure that the document's automation object raises, as a COM object can; set only by tests</summary>
		public Exception Failure { get; set; }

		/// <summary>The text document and the selection are the document itself; a designer has no text document</summary>
		public object Object(string modelKind)
		{
			if(null != Failure)
				throw Failure;
			return FullName.EndsWith(DESIGNER_EXTENSION) ? null : Adapter.As<TextDocument>(this);
		}

		public object Selection
		{
			get { return Adapter.As<TextSelection>(this); }
		}

		public TextFile TopPoint
		{
			get { return this; }
		}

		public void Activate()
		{
			_openDocuments.Remove(this);
			_openDocuments.Add(this);
		}

		public void Close(vsSaveChanges save)
		{
			// The save option is ignored and the document closes unsaved, unlike Visual Studio,
			// which asks about unsaved changes under vsSaveChangesPrompt.
			_openDocuments.Remove(this);
		}

		public void MoveToDisplayColumn(int line, int column, bool extend)
		{
			Line			=	line;
			DisplayColumn	=	column;
		}
	}
}
