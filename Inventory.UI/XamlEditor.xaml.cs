/*
 * A WPF control that wraps a RichTextBox named mainTextBox for editing a FlowDocument, with font
 * drop-downs, tables and images. The work flows two ways. When the user picks a font, the handlers
 * apply it to the selection; with no selection, they insert an empty Run at the caret that carries
 * the new font. UpdateDropDowns does the reverse: after clicks and navigation keys it reads the
 * inline at the caret and shows its font, with _updatingDropDowns stopping that from feeding back
 * into the handlers. Table commands find the row group, row and cell around the caret, edit the
 * document model directly, then clear the undo history. Image load failures are reported through
 * MinorError and are not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Inventory.UI
{
	/// <summary>
	/// Interaction logic for XamlEditor.xaml
	/// </summary>
	public partial class XamlEditor : UserControl
	{
		#region private fields

		/// <summary>
		/// Holds the fixed sizes offered in the size drop-down. UpdateDropDowns searches it for an
		/// item within 1 point of the text's size; if no item is that close, it selects nothing.
		/// </summary>
		private readonly ICollection<FontSizeComboBoxItem> _fontSizeItems;
		/// <summary>
		/// Set while UpdateDropDowns shows the text's font, so the drop-downs' handlers leave the
		/// text as it is.
		/// </summary>
		private bool _updatingDropDowns;

		#endregion

		/// <summary>
		/// Raised through OnMinorError; here only when a chosen image file can't be loaded.
		/// </summary>
		public event EventHandler<MinorXamlEditorErrorEventArgs> MinorError;

		public XamlEditor()
		{
			InitializeComponent();

			// Lists only families whose FamilyMaps collection is empty, sorted by their Source
			// name.
			fontFamilyComboBox.ItemsSource = Fonts.SystemFontFamilies.Where(f => !f.FamilyMaps.Any()).OrderBy(f => f.Source);
			_fontSizeItems = new List<FontSizeComboBoxItem>
				{
					new FontSizeComboBoxItem(8),
					new FontSizeComboBoxItem(12),
					new FontSizeComboBoxItem(16),
					new FontSizeComboBoxItem(24),
					new FontSizeComboBoxItem(36),
					new FontSizeComboBoxItem(48)
				};
			fontSizeComboBox.ItemsSource = _fontSizeItems;

			// The drop-downs get their first values once the control is loaded, from wherever the
			// caret is at that moment.
			Loaded += (sender, e) => UpdateDropDowns();
		}

		/// <summary>
		/// Returns at once while UpdateDropDowns is setting the drop-downs. A non-empty selection
		/// gets the size directly. Otherwise the caret decides the route: inside a table, the
		/// cell's paragraph is found through ChangeFontSizeInTable; anywhere else, the
		/// document-level paragraph is used.
		/// </summary>
		private void FontSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			FontSizeComboBoxItem selectedItem = fontSizeComboBox.SelectedItem as FontSizeComboBoxItem;
			if (selectedItem == null || _updatingDropDowns) return;
			double newSize = selectedItem.Value;

			TextSelection selection = mainTextBox.Selection;
			if (!selection.IsEmpty)
			{
				selection.ApplyPropertyValue(TextElement.FontSizeProperty, newSize);
				// Returns keyboard focus to the text so typing goes on after the click in the
				// drop-down.
				mainTextBox.Focus();
				return;
			}

			TextPointer caretPosition = mainTextBox.CaretPosition;
			Table currentTable = mainTextBox.Document.Blocks.BlockAtPosition(caretPosition) as Table;
			if (currentTable != null)
			{
				ChangeFontSizeInTable(newSize, caretPosition, currentTable);
			}
			else
			{
				Paragraph currentParagraph = mainTextBox.Document.Blocks.ParagraphAtPosition(caretPosition);

				ChangeFontSizeInParagraph(newSize, caretPosition, currentParagraph);
			}

			mainTextBox.Focus();
		}

		/// <summary>
		/// Does nothing if the inline at the caret is already within 1 point of the new size: 12.5
		/// against 12 differs by 0.5 and is skipped, while 16 against 12 goes on. Otherwise it
		/// inserts an empty Run with the size at the caret and moves the caret into it, so the next
		/// typed characters take that size. A null paragraph still gets the Run but no follow-up.
		/// </summary>
		private void ChangeFontSizeInParagraph(double fontSize, TextPointer currentCaretPosition, Paragraph currentParagraph)
		{
			if (currentParagraph != null)
			{
				Inline currentInline = currentParagraph.Inlines.InlineAtPosition(currentCaretPosition);
				if (currentInline != null && Math.Abs(currentInline.FontSize - fontSize) < 1) return;
			}

			Run newRun = new Run(string.Empty, currentCaretPosition) { FontSize = fontSize };
			mainTextBox.CaretPosition = newRun.ContentEnd;

			if (currentParagraph != null && currentParagraph.IsEmpty())
			{
				// True when an insertion position exists after the paragraph's end. In that case
				// PrepareMainTextBoxForEntry raises an Up key pair before the Down pair; otherwise
				// it raises only the Down pair.
				bool fakeUpKey = currentParagraph.ContentEnd.GetNextInsertionPosition(LogicalDirection.Forward) != null;
				PrepareMainTextBoxForEntry(fakeUpKey);
			}
			else if (currentParagraph != null)
			{
				// When inserting a run directly at the end of a paragraph the run always seems to gobble up the current size.  We have to manually copy the rest of the formatting and the problem goes away.
				CopyFont(currentParagraph.Inlines.Except(new List<Inline> { newRun }).LastOrDefault(), newRun);
			}
		}

		/// <summary>
		/// The caret must be inside a cell, or an ArgumentException is thrown. If the cell has no
		/// paragraph at the caret, inserting an empty Run there gives a position to look the
		/// paragraph up from, namely the Run's end.
		/// </summary>
		private void ChangeFontSizeInTable(double fontSize, TextPointer currentCaretPosition, Table currentTable)
		{
			TableCell cell = currentTable.CellAtPosition(currentCaretPosition);
			if (cell == null)
				throw new ArgumentException("FIXME - ChangeFontSizeInTable");

			Paragraph paragraph = cell.Blocks.ParagraphAtPosition(currentCaretPosition);
			if (paragraph == null)
			{
				Run run = new Run(string.Empty, currentCaretPosition);
				paragraph = cell.Blocks.ParagraphAtPosition(run.ContentEnd);
			}

			ChangeFontSizeInParagraph(fontSize, currentCaretPosition, paragraph);
		}

		/// <summary>
		/// Takes the newly added item from the event args; with nothing added it is null and the
		/// handler returns. Unlike the size handler, there is no table branch: the paragraph is
		/// looked up among the document's top-level blocks only.
		/// </summary>
		private void FontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			FontFamily newFamily = e.AddedItems.Cast<FontFamily>().SingleOrDefault();
			if (newFamily == null || _updatingDropDowns) return;

			TextSelection selection = mainTextBox.Selection;
			if (!selection.IsEmpty)
			{
				selection.ApplyPropertyValue(TextElement.FontFamilyProperty, newFamily);
				mainTextBox.Focus();
				return;
			}

			TextPointer caretPosition = mainTextBox.CaretPosition;

			Paragraph currentParagraph = mainTextBox.Document.Blocks.ParagraphAtPosition(caretPosition);
			ChangeFontFamilyInParagraph(newFamily, caretPosition, currentParagraph);

			mainTextBox.Focus();
		}

		/// <summary>
		/// Same pattern as ChangeFontSizeInParagraph, but the no-op check is exact equality with
		/// the inline's family, not a tolerance.
		/// </summary>
		private void ChangeFontFamilyInParagraph(FontFamily family, TextPointer currentCaretPosition, Paragraph currentParagraph)
		{
			if (currentParagraph != null)
			{
				Inline currentInline = currentParagraph.Inlines.InlineAtPosition(currentCaretPosition);
				if (currentInline != null && family.Equals(currentInline.FontFamily)) return;
			}

			Run newRun = new Run(string.Empty, currentCaretPosition) { FontFamily = family };

			mainTextBox.CaretPosition = newRun.ContentEnd;

			if (currentParagraph != null && currentParagraph.IsEmpty())
			{
				bool fakeUpKey = currentParagraph.ContentEnd.GetNextInsertionPosition(LogicalDirection.Forward) != null;
				PrepareMainTextBoxForEntry(fakeUpKey);
			}
			else if (currentParagraph != null)
			{
				// When inserting a run directly at the end of a paragraph the run always seems to gobble up the current family.  We have to manually copy the rest of the formatting and the problem goes away.
				Inline source = currentParagraph.Inlines.Except(new List<Inline> { newRun }).LastOrDefault();
				// Copies the four font properties other than family, which the new Run already
				// carries.
				newRun.FontSize = source.FontSize;
				newRun.FontStretch = source.FontStretch;
				newRun.FontStyle = source.FontStyle;
				newRun.FontWeight = source.FontWeight;
			}
		}

		/// <summary>
		/// Returns the editor's live document, so a caller's changes show in the editor at once.
		/// </summary>
		public FlowDocument Document
		{
			get { return mainTextBox.Document; }
		}

		/// <summary>
		/// A fresh range spanning the whole document on each call.
		/// </summary>
		public TextRange All
		{
			get { return mainTextBox.Document.All(); }
		}

		/// <summary>
		/// Exposed so a host can fill this menu with its own table layouts.
		/// </summary>
		public MenuItem CustomTableAddMenuItem
		{
			get { return customTableAddMenuItem; }
		}

		/// <summary>
		/// The text-add menu becomes visible when an item is added; each call appends one more
		/// item.
		/// </summary>
		public void AddTextMenuItem(MenuItem item)
		{
			textAddMenuItem.Visibility = Visibility.Visible;
			textAddMenuItem.Items.Add(item);
		}

		public void AddTextAtCaret(string text)
		{
			mainTextBox.CaretPosition.InsertTextInRun(text);
		}

		/// <summary>
		/// Raises synthetic key down/up pairs on mainTextBox: optionally Up, then always Down. They
		/// are FakeKeyEventArgs, so MainTextBox_KeyUp ignores them and the drop-downs keep the font
		/// just chosen.
		/// </summary>
		private void PrepareMainTextBoxForEntry(bool fakeUpKeyPress)
		{
			if (fakeUpKeyPress)
			{
				// Each synthetic event uses the text box's presentation source and the current
				// tick count as its timestamp.
				FakeKeyEventArgs fakeUpKeyDown = new FakeKeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(mainTextBox), Environment.TickCount, Key.Up) { RoutedEvent = Keyboard.KeyDownEvent };
				FakeKeyEventArgs fakeUpKeyUp = new FakeKeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(mainTextBox), Environment.TickCount, Key.Up) { RoutedEvent = Keyboard.KeyUpEvent };

				mainTextBox.RaiseEvent(fakeUpKeyDown);
				mainTextBox.RaiseEvent(fakeUpKeyUp);
			}

			FakeKeyEventArgs fakeDownKeyDown = new FakeKeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(mainTextBox), Environment.TickCount, Key.Down) { RoutedEvent = Keyboard.KeyDownEvent };
			FakeKeyEventArgs fakeDownKeyUp = new FakeKeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(mainTextBox), Environment.TickCount, Key.Down) { RoutedEvent = Keyboard.KeyUpEvent };
			mainTextBox.RaiseEvent(fakeDownKeyDown);
			mainTextBox.RaiseEvent(fakeDownKeyUp);
		}

		/// <summary>
		/// Builds a table of three columns and one row. Each cell holds a paragraph with an empty
		/// Run and has a black border 1 unit wide, the same as ApplyDefaultCellStyle.
		/// </summary>
		private void AddThreeColumnTableMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Table table = new Table();
			table.Columns.Add(new TableColumn());
			table.Columns.Add(new TableColumn());
			table.Columns.Add(new TableColumn());

			TableRow row = new TableRow();
			row.Cells.Add(new TableCell(new Paragraph(new Run(""))));
			row.Cells.Add(new TableCell(new Paragraph(new Run(""))));
			row.Cells.Add(new TableCell(new Paragraph(new Run(""))));

			TableRowGroup rowGroupTop = new TableRowGroup();
			rowGroupTop.Rows.Add(row);
			table.RowGroups.Add(rowGroupTop);

			foreach (TableRow r in rowGroupTop.Rows)
			{
				foreach (TableCell c in r.Cells)
				{
					c.BorderBrush = Brushes.Black;
					c.BorderThickness = new Thickness(1, 1, 1, 1);
				}
			}

			InsertTable(table);
		}

		/// <summary>
		/// Places the table right after the block containing the caret. If the caret is in no
		/// block, the table is appended at the document's end.
		/// </summary>
		public void InsertTable(Table table)
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			Block block = mainTextBox.Document.Blocks.BlockAtPosition(caretPosition);
			if (block == null)
			{
				mainTextBox.Document.Blocks.Add(table);
				return;
			}

			// Insert the table after our current paragraph
			mainTextBox.Document.Blocks.InsertAfter(block, table);
		}

		/// <summary>
		/// Tab is not marked handled, so AddRowToCurrentTable runs first and the RichTextBox still
		/// processes the Tab afterwards. Enter is handled only when the caret is within a table but
		/// outside all of its cells. In that case a new empty paragraph is placed after the table
		/// and the caret moved into it, and the default Enter behavior is suppressed.
		/// </summary>
		private void MainTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
				AddRowToCurrentTable();
			else if (e.Key == Key.Enter)
			{
				TextPointer caretPosition = mainTextBox.CaretPosition;

				Table currentTable = mainTextBox.Document.Blocks.TableAtPosition(caretPosition);
				if (currentTable == null) return;
				if (currentTable.CellAtPosition(caretPosition) != null) return;

				Block block = new Paragraph(new Run(""));
				mainTextBox.Document.Blocks.InsertAfter(currentTable, block);
				mainTextBox.CaretPosition = block.ContentEnd;

				e.Handled = true;
			}
		}

		/// <summary>
		/// Adds a row only when the caret is in the last cell of the last row of the last row
		/// group, which makes Tab in the final cell grow the table. The new row gets one empty
		/// bordered cell per column, so a three-column table gains three cells.
		/// </summary>
		private void AddRowToCurrentTable()
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			Block block = mainTextBox.Document.Blocks.BlockAtPosition(caretPosition);
			// An exact type test, so only a Table block qualifies; the caret may lie in no block.
			if (block == null || block.GetType() != typeof(Table)) return;

			Table table = block as Table;
			TableRowGroup rowGroup = table.RowGroups.LastOrDefault();
			if (rowGroup == null) return;

			TableRow lastRow = rowGroup.Rows.LastOrDefault();
			if (lastRow == null) return;

			TableCell lastCell = lastRow.Cells.LastOrDefault();
			if (lastCell == null || !lastCell.ContainsPosition(caretPosition)) return;

			TableRow newRow = new TableRow();
			// Counts table.Columns, not the last row's cells, so the new row matches the declared
			// column count.
			for (int i = 0; i < table.Columns.Count; i++)
			{
				TableCell cell = new TableCell(new Paragraph());
				cell.BorderBrush = Brushes.Black;
				cell.BorderThickness = new Thickness(1, 1, 1, 1);
				newRow.Cells.Add(cell);
			}

			rowGroup.Rows.Add(newRow);
		}

		/// <summary>
		/// The caret is read before the modal dialog opens, and the image goes into the paragraph
		/// found at that position.
		/// </summary>
		private void InsertImageMenuItem_Click(object sender, RoutedEventArgs e)
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			OpenFileDialog dialog = new OpenFileDialog
				{ Filter = @"All Image Files|*.jpg;*.jpeg;*.bmp;*.png;*.gif;*.tiff|All Files (*.*)|*.*" };
			// ShowDialog returns a nullable bool; a cancelled or closed dialog gives false or
			// null, and nothing happens.
			if (dialog.ShowDialog() != true) return;

			Image image;
			try
			{
				// Building the BitmapImage from the file's URI is the step that can fail. Each
				// exception type caught below raises MinorError with BadImageInsert and leaves the
				// document unchanged.
				image = new Image
						{
							Source = new BitmapImage(new Uri(dialog.FileName))
						};
			}
			catch (ArgumentException)
			{
				OnMinorError(MinorXamlEditorErrorCause.BadImageInsert);
				return;
			}
			catch (UriFormatException)
			{
				OnMinorError(MinorXamlEditorErrorCause.BadImageInsert);
				return;
			}
			catch (NotSupportedException)
			{
				OnMinorError(MinorXamlEditorErrorCause.BadImageInsert);
				return;
			}
			catch (Exception ex) when (ex is FormatException || ex is IOException)
			{
				OnMinorError(MinorXamlEditorErrorCause.BadImageInsert);
				return;
			}

			// Figure out if we're in a paragraph
			Paragraph currentParagraph = mainTextBox.Document.Blocks.ParagraphAtPosition(caretPosition);
			// The image is appended at the end of the caret's paragraph, not at the caret itself.
			// If there is no paragraph, it goes into a new paragraph added at the document's end.
			if (currentParagraph != null)
				currentParagraph.Inlines.Add(image);
			else
			{
				Paragraph newParagraph = new Paragraph();
				newParagraph.Inlines.Add(image);
				mainTextBox.Document.Blocks.Add(newParagraph);
			}
		}

		/// <summary>
		/// Uses the current caret; used after loading and after navigation keys.
		/// </summary>
		private void UpdateDropDowns()
		{
			UpdateDropDowns(mainTextBox.CaretPosition);
		}

		/// <summary>
		/// Finds the paragraph at the given position, going into the cell when the block is a
		/// table. Any other kind of block leaves the drop-downs unchanged. If no inline sits
		/// exactly at the position, the paragraph's last inline is used. The size shown is the item
		/// less than 1 point away: a size of 12.5 shows 12, while 13 is exactly 1 away from 12 and
		/// shows nothing.
		/// </summary>
		private void UpdateDropDowns(TextPointer caretPosition)
		{
			// Find the current block
			Block block = mainTextBox.Document.Blocks.BlockAtPosition(caretPosition);

			Paragraph paragraph = null;
			Table asTable = block as Table;
			if (asTable != null)
			{
				TableCell cell = asTable.CellAtPosition(caretPosition);
				if (cell == null) return;
				paragraph = cell.Blocks.ParagraphAtPosition(caretPosition);
			}
			else
				paragraph = block as Paragraph;
			if (paragraph == null) return;

			// Find the current inline
			Inline currentInline = paragraph.Inlines.InlineAtPosition(caretPosition);
			if (currentInline == null)
			{
				currentInline = paragraph.Inlines.LastInline;
			}
			if (currentInline == null) return;

			// Setting SelectedItem raises the SelectionChanged handlers. These return early while
			// the drop-downs are being updated, so neither the caret nor the selection is changed.
			_updatingDropDowns = true;
			fontFamilyComboBox.SelectedItem = currentInline.FontFamily;
			fontSizeComboBox.SelectedItem = _fontSizeItems.FirstOrDefault(i => Math.Abs(i.Value - currentInline.FontSize) < 1);
			_updatingDropDowns = false;
		}

		/// <summary>
		/// Runs before the RichTextBox moves the caret, so the clicked point is used instead of
		/// CaretPosition. Clicks outside the control's bounds are ignored.
		/// </summary>
		private void MainTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point mousePosition = Mouse.GetPosition(mainTextBox);

			if ((mousePosition.X < 0) || (mousePosition.Y < 0))
				return; //ignore values returned when outside of the window
			if (mousePosition.X > mainTextBox.ActualWidth || mousePosition.Y > mainTextBox.ActualHeight)
				return; //ignore values returned when outside of the window

			TextPointer caretPosition = mainTextBox.GetPositionFromPoint(e.GetPosition(mainTextBox), true);
			// GetPositionFromPoint with snapping returns the nearest position. Stepping back to an
			// insertion position means the font shown is that of the text before the click point.
			UpdateDropDowns(caretPosition.GetInsertionPosition(LogicalDirection.Backward));
		}

		/// <summary>
		/// Only keys that IsNavigational accepts refresh the drop-downs, and synthetic keys are
		/// skipped by their type.
		/// </summary>
		private void MainTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key.IsNavigational() && !(e is FakeKeyEventArgs))
				UpdateDropDowns();
		}

		private void OnMinorError(MinorXamlEditorErrorCause cause)
		{
			// Copies the delegate into a local first, so a handler removed on another thread
			// between the null check and the call can't leave a null invocation.
			EventHandler<MinorXamlEditorErrorEventArgs> handler = Volatile.Read(ref MinorError);
			if (handler != null)
				handler(this, new MinorXamlEditorErrorEventArgs(cause));
		}

		/// <summary>
		/// First requires a row group that contains the caret; if none does, it throws
		/// InvalidOperationException. Each new cell copies the style of the cell above it in the
		/// same column. If the current row has fewer cells than the table has columns, the extra
		/// new cells get the default style.
		/// </summary>
		private void InsertRowBelowButton_Click(object sender, RoutedEventArgs e)
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			Table currentTable = mainTextBox.Document.Blocks.TableAtPosition(caretPosition);
			if (currentTable == null) return;
			TableRowGroup currentGroup = currentTable.RowGroups.First(rg => rg.ContainsPosition(caretPosition));
			TableRow currentRow = currentGroup.Rows.FirstOrDefault(r => r.ContainsPosition(caretPosition));
			if (currentRow == null) return;

			int currentRowIndex = currentGroup.Rows.IndexOf(currentRow);

			TableRow newRow = new TableRow();
			for (int i = 0; i < currentTable.Columns.Count; i++)
			{
				TableCell cell = new TableCell(new Paragraph());
				if (currentRow.Cells.Count > i)
					CopyCellStyle(currentRow.Cells[i], cell);
				else
					ApplyDefaultCellStyle(cell);
				newRow.Cells.Add(cell);
			}

			// Note that we insert into the underlying model, which causes the view to update, but the view isn't going to change the model back.  An easy way to get yourself into trouble.
			currentGroup.Rows.Insert(currentRowIndex + 1, newRow);
			// Clears undo after the direct model edit, so no undo step can refer to the table as
			// it was.
			mainTextBox.ResetUndoHistory();
		}

		private void InsertRowAboveButton_Click(object sender, RoutedEventArgs e)
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			Table currentTable = mainTextBox.Document.Blocks.TableAtPosition(caretPosition);
			if (currentTable == null) return;
			TableRowGroup currentGroup = currentTable.RowGroups.First(rg => rg.ContainsPosition(caretPosition));
			TableRow currentRow = currentGroup.Rows.FirstOrDefault(r => r.ContainsPosition(caretPosition));
			if (currentRow == null) return;
			int currentRowIndex = currentGroup.Rows.IndexOf(currentRow);

			TableRow newRow = new TableRow();
			for (int i = 0; i < currentTable.Columns.Count; i++)
			{
				TableCell cell = new TableCell(new Paragraph());
				if (currentRow.Cells.Count > i)
					CopyCellStyle(currentRow.Cells[i], cell);
				else
					ApplyDefaultCellStyle(cell);
				newRow.Cells.Add(cell);
			}

			// Note that we insert into the underlying model, which causes the view to update, but the view isn't going to change the model back.  An easy way to get yourself into trouble.
			currentGroup.Rows.Insert(currentRowIndex, newRow);
			mainTextBox.ResetUndoHistory();
		}

		/// <summary>
		/// The caret cell's index in its row is taken as the column index. A new TableColumn goes
		/// right after it, and every row in every group gets a new cell at the matching place.
		/// </summary>
		private void InsertColumnAfterButton_Click(object sender, RoutedEventArgs e)
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			Table currentTable = mainTextBox.Document.Blocks.TableAtPosition(caretPosition);
			if (currentTable == null) return;
			TableRow currentRow = currentTable.RowGroups.First(rg => rg.ContainsPosition(caretPosition)).Rows.FirstOrDefault(r => r.ContainsPosition(caretPosition));
			if (currentRow == null) return;
			TableCell currentCell = currentTable.CellAtPosition(caretPosition);
			int currentCellIndex = currentRow.Cells.IndexOf(currentCell);

			currentTable.Columns.Insert(currentCellIndex + 1, new TableColumn());
			foreach (TableRowGroup rowGroup in currentTable.RowGroups)
			{
				foreach (TableRow row in rowGroup.Rows)
				{
					TableCell cell = new TableCell(new Paragraph());
					// The new cell takes its style from the cell at the caret's column in that
					// row. A row too short to have that cell gets the default style, at its end.
					if (row.Cells.Count > currentCellIndex)
						CopyCellStyle(row.Cells[currentCellIndex], cell);
					else
						ApplyDefaultCellStyle(cell);
					// With the caret in cell index 1, column and cells go in at index 2. A row
					// with only one cell gets its new cell at index 1, which is its end.
					row.Cells.Insert(Math.Min(currentCellIndex + 1, row.Cells.Count), cell);
				}
			}

			mainTextBox.ResetUndoHistory();
		}

		/// <summary>
		/// Mirrors the insert-after logic at the caret cell's own index, so that cell and those
		/// after it shift one place right.
		/// </summary>
		private void InsertColumnBeforeButton_Click(object sender, RoutedEventArgs e)
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			Table currentTable = mainTextBox.Document.Blocks.TableAtPosition(caretPosition);
			if (currentTable == null) return;
			TableRow currentRow = currentTable.RowGroups.First(rg => rg.ContainsPosition(caretPosition)).Rows.FirstOrDefault(r => r.ContainsPosition(caretPosition));
			if (currentRow == null) return;
			TableCell currentCell = currentTable.CellAtPosition(caretPosition);
			int currentCellIndex = currentRow.Cells.IndexOf(currentCell);

			currentTable.Columns.Insert(currentCellIndex, new TableColumn());
			foreach (TableRowGroup rowGroup in currentTable.RowGroups)
			{
				foreach (TableRow row in rowGroup.Rows)
				{
					TableCell cell = new TableCell(new Paragraph());
					if (row.Cells.Count > currentCellIndex)
						CopyCellStyle(row.Cells[currentCellIndex], cell);
					else
						ApplyDefaultCellStyle(cell);
					// For a row shorter than the index, Math.Min appends the new cell at the row's
					// end.
					row.Cells.Insert(Math.Min(currentCellIndex, row.Cells.Count), cell);
				}
			}

			mainTextBox.ResetUndoHistory();
		}

		/// <summary>
		/// Removes the column at the caret cell's index and the cell at that index in every row.
		/// Each row must have a cell there, or RemoveAt throws ArgumentOutOfRangeException.
		/// </summary>
		private void DeleteColumnButton_Click(object sender, RoutedEventArgs e)
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			Table currentTable = mainTextBox.Document.Blocks.TableAtPosition(caretPosition);
			if (currentTable == null) return;
			TableRow currentRow = currentTable.RowGroups.First(rg => rg.ContainsPosition(caretPosition)).Rows.FirstOrDefault(r => r.ContainsPosition(caretPosition));
			if (currentRow == null) return;
			TableCell currentCell = currentTable.CellAtPosition(caretPosition);
			int currentCellIndex = currentRow.Cells.IndexOf(currentCell);

			currentTable.Columns.RemoveAt(currentCellIndex);
			foreach (TableRowGroup rowGroup in currentTable.RowGroups)
			{
				foreach (TableRow row in rowGroup.Rows)
					row.Cells.RemoveAt(currentCellIndex);
			}

			mainTextBox.ResetUndoHistory();
		}

		/// <summary>
		/// Removes only the caret's row. The table stays in the document even if it then has no
		/// rows.
		/// </summary>
		private void DeleteRowButton_Click(object sender, RoutedEventArgs e)
		{
			TextPointer caretPosition = mainTextBox.CaretPosition;

			Table currentTable = mainTextBox.Document.Blocks.TableAtPosition(caretPosition);
			if (currentTable == null) return;
			TableRowGroup currentGroup = currentTable.RowGroups.First(rg => rg.ContainsPosition(caretPosition));
			TableRow currentRow = currentGroup.Rows.FirstOrDefault(r => r.ContainsPosition(caretPosition));
			if (currentRow == null) return;
			int currentRowIndex = currentGroup.Rows.IndexOf(currentRow);

			currentGroup.Rows.RemoveAt(currentRowIndex);

			mainTextBox.ResetUndoHistory();
		}

		/// <summary>
		/// Copies the border, plus the first paragraph's alignment, padding and font (not its
		/// size), from one cell to another. Both cells must be non-null, and the paragraph part is
		/// skipped unless each cell starts with a Paragraph.
		/// </summary>
		private static void CopyCellStyle(TableCell source, TableCell destination)
		{
			if (destination == null) throw new ArgumentNullException("destination");
			if (source == null) throw new ArgumentNullException("source");

			destination.BorderBrush = source.BorderBrush;
			destination.BorderThickness = source.BorderThickness;

			Paragraph sourceFirstBlock = source.Blocks.FirstBlock as Paragraph;
			Paragraph destinationFirstBlock = destination.Blocks.FirstBlock as Paragraph;
			if (sourceFirstBlock != null && destinationFirstBlock != null)
			{
				destinationFirstBlock.TextAlignment = sourceFirstBlock.TextAlignment;
				destinationFirstBlock.Padding = sourceFirstBlock.Padding;

				CopyFont(sourceFirstBlock, destinationFirstBlock);
			}
		}

		/// <summary>
		/// The same black border, 1 unit on each side, that new three-column tables get.
		/// </summary>
		private static void ApplyDefaultCellStyle(TableCell cell)
		{
			if (cell == null) throw new ArgumentNullException("cell");

			cell.BorderBrush = Brushes.Black;
			cell.BorderThickness = new Thickness(1, 1, 1, 1);
		}

		/// <summary>
		/// Copies family, stretch, style and weight, never FontSize, so callers keep control of
		/// size separately. Both arguments must be non-null.
		/// </summary>
		private static void CopyFont(TextElement source, TextElement destination)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");

			destination.FontFamily = source.FontFamily;
			destination.FontStretch = source.FontStretch;
			destination.FontStyle = source.FontStyle;
			destination.FontWeight = source.FontWeight;
		}

		/// <summary>
		/// One size entry for the drop-down: Display is the size formatted in the current culture,
		/// and Value is compared numerically.
		/// </summary>
		private class FontSizeComboBoxItem
		{
			public FontSizeComboBoxItem(double fontSize)
			{
				Display = fontSize.ToString(CultureInfo.CurrentCulture);
				Value = fontSize;
			}

			public string Display { get; set; }
			public double Value { get; set; }
		}

		// Sometimes we need to emulate a KeyDown/KeyUp event for the RichTextBox
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		private class FakeKeyEventArgs : KeyEventArgs
		{
			/// <summary>
			/// Adds no members; the type alone lets MainTextBox_KeyUp tell events from
			/// PrepareMainTextBoxForEntry apart from real key presses.
			/// </summary>
			public FakeKeyEventArgs(KeyboardDevice keyboard, PresentationSource inputSource, int timestamp, Key key)
				: base(keyboard, inputSource, timestamp, key)
			{
			}
		}
	}
}
