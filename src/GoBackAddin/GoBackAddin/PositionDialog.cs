using System;
using System.Drawing;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CodeProject.VsNetAddins.GoBackAddin
{
	#region PositionDialog class

	/// <summary>Displays all the prior cursor positions for reuse</summary>
	public class PositionDialog : System.Windows.Forms.Form
	{
		#region Constants

		/// <summary>Display column index</summary>
		private const int COLUMN_INDEX = 0;
		
		/// <summary>How many characters we typically need for the ellipses ...</summary>
		private const String ELLIPSES = "...";
		
		/// <summary>
		/// The default maximum length of a path stored in the list.
		/// </summary>
		private const int MAX_PATH = 50;

		/// <summary>Regular expression to more usefully chop down paths that are too wide for the grid</summary>
		private const string REGEX_PATH_EXTRACTION		=	@"(?<drive>[A-Z]:\\)(?<root>.+?\\)(?<parent>.+?\\)(?<file>\w+\.[A-Za-z]{2,3})$";

		#endregion Constants

		#region Member variables
		/// <summary>
		/// Matches only a drive, a first folder, one or more further folders, and a word-character
		/// file name with a 2 or 3 letter extension. For C:\a\b\c\f.cs that gives drive "C:\", root
		/// "a\", parent "b\c\" and file "f.cs". Any other path falls back to ClipString.
		/// </summary>
		private static Regex _regexPathExtractor = new Regex(REGEX_PATH_EXTRACTION, RegexOptions.Compiled);
		private ListView LocationsListView;
		private System.Windows.Forms.ColumnHeader Index;
		private System.Windows.Forms.ColumnHeader Document;
		private System.Windows.Forms.ColumnHeader LineNumber;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.Button Clear;
		private PositionManager	_pm	=	null;
		private object[]				_positions		= null;
		private DocumentPosition		_selectedPosition= null;

		private System.ComponentModel.IContainer components=null;
		#endregion Member variables

		#region Constructors

		/// <summary> ctor </summary>
		public PositionDialog()
		{ 
			InitializeComponent();
		}
		#endregion Constructors

		#region Public properties

		/// <summary>Gets the position the user selected in the list</summary>
		public DocumentPosition SelectedPosition
		{
			get { return _selectedPosition; }
		}

		/// <summary>Gets whether the documents skipped over on the way to the selected position are to be closed</summary>
		public bool CloseSkippedDocuments
		{
			get { return CloseDocuments.Checked; }
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (null != components)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Cancel = new System.Windows.Forms.Button();
			this.LocationsListView = new System.Windows.Forms.ListView();
			this.Index = new System.Windows.Forms.ColumnHeader();
			this.Document = new System.Windows.Forms.ColumnHeader();
			this.LineNumber = new System.Windows.Forms.ColumnHeader();
			this.Clear = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.CloseDocuments = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(352, 200);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 2;
			this.Cancel.Text = "Cancel";
			// 
			// LocationsListView
			// 
			this.LocationsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								 this.Index,
																								 this.Document,
																								 this.LineNumber});
			this.LocationsListView.FullRowSelect = true;
			this.LocationsListView.GridLines = true;
			this.LocationsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.LocationsListView.HideSelection = false;
			this.LocationsListView.Location = new System.Drawing.Point(0, 8);
			this.LocationsListView.MultiSelect = false;
			this.LocationsListView.Name = "LocationsListView";
			this.LocationsListView.Size = new System.Drawing.Size(432, 184);
			this.LocationsListView.TabIndex = 3;
			this.LocationsListView.View = System.Windows.Forms.View.Details;
			this.LocationsListView.SelectedIndexChanged += new System.EventHandler(this.LocationsListView_SelectedIndexChanged);
			// 
			// Index
			// 
			this.Index.Text = "#";
			this.Index.Width = 51;
			// 
			// Document
			// 
			this.Document.Text = "Document Name";
			this.Document.Width = 300;
			// 
			// LineNumber
			// 
			this.LineNumber.Text = "Line Number";
			this.LineNumber.Width = 77;
			// 
			// Clear
			// 
			this.Clear.Location = new System.Drawing.Point(8, 200);
			this.Clear.Name = "Clear";
			this.Clear.TabIndex = 4;
			this.Clear.Text = "Clear";
			this.toolTip1.SetToolTip(this.Clear, "Clears the document location history and closes this form");
			this.Clear.Click += new System.EventHandler(this.Clear_Click);
			// 
			// CloseDocuments
			// 
			this.CloseDocuments.Checked = true;
			this.CloseDocuments.CheckState = System.Windows.Forms.CheckState.Checked;
			this.CloseDocuments.Location = new System.Drawing.Point(96, 200);
			this.CloseDocuments.Name = "CloseDocuments";
			this.CloseDocuments.Size = new System.Drawing.Size(216, 24);
			this.CloseDocuments.TabIndex = 5;
			this.CloseDocuments.Text = "Close Skipped Over Documents ";
			this.toolTip1.SetToolTip(this.CloseDocuments, "If checked, any (non-modified)  document that is skipped over when returning to t" +
				"he selected location is closed");
			// 
			// PositionDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(432, 230);
			this.Controls.Add(this.CloseDocuments);
			this.Controls.Add(this.Clear);
			this.Controls.Add(this.LocationsListView);
			this.Controls.Add(this.Cancel);
			this.Name = "PositionDialog";
			this.Text = "Click on a row to jump to that location";
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code

		#region Event Handlers
		private void Clear_Click(object sender, System.EventArgs e)
		{
			_pm.ClearRecordedPositions();
			// Re-read after clearing so the array no longer holds the discarded positions.
			_positions	=	_pm.Positions;
			DialogResult	=	System.Windows.Forms.DialogResult.Cancel;
			Close();
		}
		
		private void LocationsListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ListView.SelectedListViewItemCollection	slic	=	LocationsListView.SelectedItems;
			
			ListViewItem	lvi	=	slic[0];
			int				idx	=	int.Parse( lvi.SubItems[COLUMN_INDEX].Text );
			// Rows are numbered from Length down to 1 while _positions is newest first. With 3
			// positions, row "3" maps to index 0 (top of stack) and row "1" maps to index 2.
			int				pos	=	_positions.Length - idx;
			_selectedPosition	=	(DocumentPosition)_positions[pos];
			
			// Remove these positions from the position cache
			_pm.RemoveToPosition( _selectedPosition, CloseDocuments.Checked );

			// OK is what makes Exec read SelectedPosition and move the cursor.
			DialogResult	=	System.Windows.Forms.DialogResult.OK;
			Close();
		}
		#endregion Event Handlers
		#endregion Public properties
		
		#region Utility Methods

		
		/// <summary>Clips the input string to the specified length returning the result</summary>
		/// <param term='input'>The string to be clipped</param>
		/// <param term='maxLength'>The length to which to clip the incoming string</param>
		/// <returns>The clipped portion of the input string less the ELLIPSES constant</returns>
		private string ClipString(string input, int maxLength)
		{
			// Inner variable declarations
			int		len;
			int		pos;
			String	result;
      
			// So we have an input string of say C:\Windows\My Documents\Visual Studio Projects\WindowsApplication1\Form1.cs.
			//  usually what we want to do is clip that overall string to something smaller but still useful to the user that he/she can associate that path with a 
			//  valid position in our list.  We would also like this to be meaningful and so we will use an intelligent mechanism for trimming the string up.
			
			// The first trimming operation to the incoming string is to add that text up until the next point at which we have characters of the
			//  same length and then reinsert the ellipsis in that location, this gives us C:... --> C:...WindowApplication1\Form1.cs. and
			//  so gives us a result that has ridden itself of that first superfluous directory but still has the intermediate My Documents and
			//  Visual Studio Projects which we want to trim as well.
			pos	= input.Length - maxLength + ELLIPSES.Length;
			// Now we want to trim away as much as possible of the beginning part of the string and so we will add our ellipsis in on the front and
			//  provide a string that is shorter than the desired length by the length of the ellipsis to account for this addition.  This gives us ...WindowApplication1\Form1.cs which
			//  is much more readable at the expense of some text that had no meaning anyway.
			len	= maxLength - ELLIPSES.Length;

			// Keeps the last maxLength-3 characters behind "...", so the result is exactly
			// maxLength long; this needs input.Length >= maxLength-3. Example: 60 characters with
			// maxLength 50 gives pos 13, len 47 and a 50-character result.
			result = ELLIPSES + input.Substring( pos, len );
			
			return result;
		}
		
		/// <summary>
		/// Trims a path to a manageable length, greedily tries to maintain the maximum file name possible
		/// </summary>
		/// <param name="path">
		/// The path to trim to fit
		/// </param>
		/// <param name="maxLength">
		/// The maximum number of characters to leave in the string
		/// </param>
		/// <returns>
		/// The modified file path with it's much more manageable length.
		/// </returns>
		private string TrimPath(string path, int maxLength)
		{
			// A path that fits together with an ellipsis is returned unchanged.
			string result = path;
			
			// By default we want to trim off our string to the desired length, but we would like our filname, at minimum, to remain in the final
			//  result
			if(path.Length + ELLIPSES.Length > maxLength)
			{
				// Try to squeeze in the directory names until we cannot fit any more, this logic should leave us with a string like:
				//  C:\My Documents\Visual Studio Projects\Writing a VisualStudio.Net Add-In
				
				Match	regexMatch	=	_regexPathExtractor.Match(path);
				// If we didn't extract the useful components of the path we will simply clip the thing off
				if(regexMatch.Success)
				{
					string	root	=	regexMatch.Groups["root"].Value;
					string	drive	=	regexMatch.Groups["drive"].Value;
					string	parent	=	regexMatch.Groups["parent"].Value;
					string	file	=	regexMatch.Groups["file"].Value;
					
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					sb.Append(drive);
					sb.Append(root);

					// Determine what path we have to work with for the available path length
					if((drive.Length + root.Length + file.Length) >= maxLength - ELLIPSES.Length)
					{
						// If our remaining path will not fit into our allotted length, we just return a clipped version of the path
						sb.Append(file);
						// Clipping from the front drops the drive and root first and keeps the
						// file name.
						result = ClipString(sb.ToString(), maxLength);
					}
					else
					{
						// Clip the remaining parent path such that it fits into the remaining room and then append the parent, then the file
						string	clippedParent	=	ClipString(parent,maxLength - drive.Length - root.Length - file.Length);
						sb.Append(clippedParent);
						sb.Append(file);
						result	=	sb.ToString();
					}
				}
				else
				{
					// We don't understand this path, we will just clip it.
					result = ClipString(path,maxLength);
				}
			}
			
			return result;
		}
		#endregion Utility Methods
		
		#region Methods
		private System.Windows.Forms.CheckBox CloseDocuments;
		private System.Windows.Forms.ToolTip toolTip1;
		
		/// <summary>
		/// Initializes this instance of the class to the specified position manager
		/// </summary>
		/// <param name="pm">The position manager holding the recorded positions</param>
		public void InitializeForm( PositionManager pm )
		{
			_pm			=	pm;
			// A snapshot of the stack, newest first; the list rows follow this order.
			_positions	=	pm.Positions;

			InitializeForm();
		}

		/// <summary>
		/// This function should be called once after the object has been created and before it is
		/// made visible.  This initializes internal variables and data structures.
		/// </summary>
		public void InitializeForm()
		{
			// If we aren't given any previous locations, we don't even want to initialize the form further
			if(null != _positions)
			{
				// count runs from Length down to 1, so the newest position gets the highest
				// number. The selection handler maps that number back to an array index.
				int	count = _positions.Length,i	=	0;

				for( i=0; i < _positions.Length; i++ )
				{
					DocumentPosition	dp	=	(DocumentPosition)_positions[i];

					// Column 0 must hold the number, because the selection handler parses the
					// COLUMN_INDEX sub-item.
					string[]	strings	=	new string[] {count.ToString(),TrimPath(dp.DocumentName,MAX_PATH),dp.LineNumber.ToString()};
					ListViewItem	lvi	=	new ListViewItem( strings );

					LocationsListView.Items.Add( lvi );
					count--;
				}
			}
		}
		#endregion Methods
	}
	#endregion PositionDialog class
}
