using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CodeProject.VsNetAddins.GoBackAddin;
using VisualStudio;
using Xunit;

namespace GoBackAddin.Tests
{
	/// <summary>Each test loads the add-in into the stand-in Visual Studio and types commands into it</summary>
	public class ConnectTests
	{
		/// <summary>
		/// The add-in's ProgID followed by the command name, which is how
		/// CommandTable.AddNamedCommand names an add-in's commands.
		/// </summary>
		const string	PREVIOUS	=	"GoBackAddin.Connect.PreviousLocation";
		const string	CHOOSE		=	"GoBackAddin.Connect.ChooseLocation";
		const string	A			=	@"C:\Shop\A.cs";
		const string	B			=	@"C:\Shop\B.cs";
		const string	C			=	@"C:\Shop\C.cs";
		/// <summary>
		/// Ends in .resx, so TextFile.Object gives no text document for it, as for a designer.
		/// </summary>
		const string	RESX		=	@"C:\Shop\Strings.resx";

		readonly StringWriter	_out	=	new StringWriter();
		readonly Host			_host;

		/// <summary>
		/// Load prints the Tools bar line into _out, which the first test reads before any Run
		/// clears it.
		/// </summary>
		public ConnectTests()
		{
			_host	=	new Host(_out);
			_host.Load();
		}

		/// <summary>Runs the lines and gives what the last one printed (with none, what the last command printed)</summary>
		string Run(params string[] lines)
		{
			foreach(string line in lines)
			{
				// Clearing before each line leaves only the last line's output; with no lines
				// nothing is cleared, so Run() returns what an earlier call, such as the one
				// inside Choose, printed.
				_out.GetStringBuilder().Clear();
				_host.Run(line);
			}
			return _out.ToString().TrimEnd();
		}

		static string NotAvailable(string command)
		{
			return "Command \"" + command + "\" is not available.";
		}

		/// <summary>Runs Choose Location ..., reads the rows of the dialog, then does what a person would</summary>
		List<string> Choose(Action<Form> act)
		{
			List<string>	rows	=	new List<string>();
			EventHandler	idle	=	null;
			// The handler removes itself on the first idle that finds the dialog, so act runs
			// once; the removal after Run covers a command that never showed it.
			idle	=	delegate
			{
				foreach(Form dialog in Application.OpenForms)
				{
					if(dialog is PositionDialog)
					{
						Application.Idle	-=	idle;
						// Each row joins three columns: number, path and line, e.g. "4
						// C:\Shop\C.cs 20".
						foreach(ListViewItem item in ((ListView)dialog.Controls["LocationsListView"]).Items)
							rows.Add(item.SubItems[0].Text + " " + item.SubItems[1].Text + " " + item.SubItems[2].Text);
						act(dialog);
						return;
					}
				}
			};
			Application.Idle	+=	idle;
			Run(CHOOSE);
			Application.Idle	-=	idle;
			return rows;
		}

		static void Pick(Form dialog, int row)
		{
			((ListView)dialog.Controls["LocationsListView"]).Items[row].Selected	=	true;
		}

		static void Click(Form dialog, string button)
		{
			((Button)dialog.Controls[button]).PerformClick();
		}

		/// <summary>A at 1 (opened B), B at 5 (opened C), C at 7 and C at 20 recorded, the cursor at C [30:1]</summary>
		void RecordFourPlaces()
		{
			Run("File.OpenFile " + A, "Edit.GoToDefinition " + B + " 5", "Edit.GoToDefinition " + C + " 7", "Edit.GoTo 20", "Edit.GoTo 30");
		}

		[Fact]
		public void LoadPlacesTheButtonsAndCommandsWaitForAPlace()
		{
			Assert.Equal("Tools: Previous Location | Choose Location ...", _out.ToString().TrimEnd());
			Assert.StartsWith(NotAvailable(PREVIOUS), Run(PREVIOUS));
			Assert.StartsWith(NotAvailable(CHOOSE), Run(CHOOSE));
		}

		[Fact]
		public void PreviousLocationStepsBackAndClosesWhatTheJumpOpened()
		{
			Run("File.OpenFile " + A, "Edit.GoTo 10", "Edit.GoToDefinition " + B + " 5", "Edit.GoTo 30");
			// Three places were recorded (A 1, A 10, B 5); each step takes the newest, and leaving
			// B closes it because the jump opened it, so the fourth step finds none.
			Assert.Equal(B + " [5:1] (2 open)", Run(PREVIOUS));
			Assert.Equal(A + " [10:1] (1 open)", Run(PREVIOUS));
			Assert.Equal(A + " [1:1] (1 open)", Run(PREVIOUS));
			Assert.StartsWith(NotAvailable(PREVIOUS), Run(PREVIOUS));
		}

		[Fact]
		public void StayingOnTheLineRecordsNothing()
		{
			// FindNext leaves the cursor at 1:1 and GoTo 1 8 changes only the column, so the line
			// never changes.
			Run("File.OpenFile " + A, "Edit.FindNext", "Edit.GoTo 1 8");
			Assert.StartsWith(NotAvailable(PREVIOUS), Run(PREVIOUS));
		}

		[Fact]
		public void ModifiedDocumentStaysOpen()
		{
			Run("File.OpenFile " + A, "Edit.GoToDefinition " + B + " 5");
			// Marking B modified keeps it open when going back, hence 2 open.
			_host.DTE.Documents.Item(B).Saved	=	false;
			Assert.Equal(A + " [1:1] (2 open)", Run(PREVIOUS));
		}

		[Fact]
		public void ChoosingARowJumpsThereAndDropsTheNewerPlaces()
		{
			RecordFourPlaces();
			List<string>	rows	=	Choose(d => Pick(d, 2));
			// Rows are newest first; Pick index 2 is the third row, "2 B 5". The next Previous
			// reaches A 1 because C 20 and C 7 were dropped.
			Assert.Equal(new[] { "4 " + C + " 20", "3 " + C + " 7", "2 " + B + " 5", "1 " + A + " 1" }, rows);
			Assert.Equal(B + " [5:1] (2 open)", Run());
			Assert.Equal(A + " [1:1] (1 open)", Run(PREVIOUS));
		}

		[Fact]
		public void SkippedDocumentsStayOpenWhenNotToBeClosed()
		{
			RecordFourPlaces();
			Choose(d => { ((CheckBox)d.Controls["CloseDocuments"]).Checked = false; Pick(d, 2); });
			// With closing turned off, C stays open beside A and B: 3 open.
			Assert.Equal(B + " [5:1] (3 open)", Run());
		}

		[Fact]
		public void ClearEmptiesTheHistory()
		{
			RecordFourPlaces();
			Choose(d => Click(d, "Clear"));
			Assert.StartsWith(NotAvailable(PREVIOUS), Run(PREVIOUS));
			Assert.StartsWith(NotAvailable(CHOOSE), Run(CHOOSE));
		}

		[Fact]
		public void ChooseNeedsTwoPlacesAndCancelChangesNothing()
		{
			Run("File.OpenFile " + A, "Edit.GoTo 10");
			Assert.StartsWith(NotAvailable(CHOOSE), Run(CHOOSE));
			Run("Edit.GoTo 20");
			// Only one place (A 1) existed before GoTo 20 added A 10, so the dialog now shows two
			// rows.
			Assert.Equal(2, Choose(d => Click(d, "Cancel")).Count);
			Assert.Equal(A + " [20:1] (1 open)", Run());
			Assert.Equal(A + " [10:1] (1 open)", Run(PREVIOUS));
		}

		[Fact]
		public void LongPathsAreTrimmedInTheList()
		{
			Run(@"File.OpenFile C:\Projects\Shop\Orders\Forms\Dialogs\Customer\OrderForm.cs",
				@"Edit.GoToDefinition C:\Customer_Relationship_Management_Department\Orders\CustomerOrderForm.cs 1",
				"Edit.GoToDefinition /home/developer/projects/shop/orders/forms/OrderForm.cs 1",
				"Edit.GoToDefinition " + A + " 1");
			List<string>	rows	=	Choose(d => Click(d, "Cancel"));
			// The expected rows show long paths shortened with "...", keeping the tail, or the
			// first folder and the tail.
			Assert.Equal(new[] {
				"3 ...veloper/projects/shop/orders/forms/OrderForm.cs 1",
				@"2 ...ship_Management_Department\CustomerOrderForm.cs 1",
				@"1 C:\Projects\...Forms\Dialogs\Customer\OrderForm.cs 1" }, rows);
		}

		[Fact]
		public void UnloadedAddInRecordsNothing()
		{
			// After Unload the commands stay in the table but stay unavailable, since nothing was
			// recorded.
			_host.Unload();
			Run("File.OpenFile " + A, "Edit.GoTo 10");
			Assert.StartsWith(NotAvailable(PREVIOUS), Run(PREVIOUS));
		}

		[Fact]
		public void ErrorInAHookGoesToTheOutputPane()
		{
			Run("File.OpenFile " + A);
			// Failure makes TextFile.Object throw; the exception goes to the "GoBack Add-in" pane
			// and the move still ends at [1:1].
			_host.ActiveDocument.Failure	=	new COMException("The object invoked has disconnected from its clients.");
			string	output	=	Run("Edit.FindNext");
			Assert.StartsWith("[GoBack Add-in] System.Runtime.InteropServices.COMException", output);
			Assert.EndsWith(A + " [1:1] (1 open)", output);
		}

		[Fact]
		public void ADesignerHasNoPlaceToRecord()
		{
			Run("File.OpenFile " + A);
			// Neither the jump into the designer nor the jump out of it leaves a place to go back
			// to.
			Assert.Equal(RESX + " [1:1] (2 open)", Run("Edit.GoToDefinition " + RESX + " 1"));
			Assert.Equal(A + " [5:1] (2 open)", Run("Edit.GoToDefinition " + A + " 5"));
			Assert.StartsWith(NotAvailable(PREVIOUS), Run(PREVIOUS));
		}

		[Fact]
		public void GoingBackPastDocumentsTheUserClosed()
		{
			RecordFourPlaces();
			// File.Close closes C, the active document; picking B 5 afterwards still reaches B
			// with A and B open.
			Run("File.Close");
			Choose(d => Pick(d, 2));
			Assert.Equal(B + " [5:1] (2 open)", Run());
			Run("File.OpenFile " + A, "File.Close");
			Assert.Equal("(no document) (0 open)", Run(PREVIOUS));
		}
	}
}
