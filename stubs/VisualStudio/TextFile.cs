// Part of the stand-in for Visual Studio, which cannot run here: an open text document with its cursor,
// answering the EnvDTE Document, TextDocument, TextSelection and TextPoint members that the add-in calls.
using System.Collections.Generic;
using EnvDTE;

namespace VisualStudio
{
	/// <summary>An open text document and the cursor in it</summary>
	public class TextFile
	{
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

		/// <summary>The text document and the selection are the document itself</summary>
		public object Object(string modelKind)
		{
			return Adapter.As<TextDocument>(this);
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
			_openDocuments.Remove(this);
		}

		public void MoveToDisplayColumn(int line, int column, bool extend)
		{
			Line			=	line;
			DisplayColumn	=	column;
		}
	}
}
