/*
 * Shows the records of a table file, opened through DbfApi.DbfTable, in a read-only virtual grid,
 * with a selector for the text encoding used to read it. LoadFile stores the path, and
 * setupFileContain then closes any earlier table, opens the new one, builds one column per field
 * and sets the row count. The grid then pulls each cell through CellValueNeeded, which loads that
 * row's record on demand. Changing the encoding passes it to the open table and repaints, so
 * visible cells are fetched again. localProcessor is the one shared handle: it is null whenever no
 * file is loaded, and closing the form releases it.
 */
using System;
using System.Text;

namespace DbfViewer {
	public class PreviewForm : System.Windows.Forms.Form {
		/// <summary>
		/// This is the key used by the options' encoding lookups, not a position in the selector.
		/// GetEncodingItemIndex and GetEncodingAt convert between the two.
		/// </summary>
		public int EncodingIndex;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.DataGridView viewGrid;

		public PreviewForm () {
			// InitializeComponent has to run first, because it creates the selector that is filled
			// on the next line.
			InitializeComponent();

			Shared.SharedState.Options.FillEncodings(this.sampleEncodingSelector);

			EncodingIndex = Shared.SharedState.Options.InputEncoding;
		}

		string currentFileName;
		DbfApi.DbfTable localProcessor;

		/// <summary>
		/// Setting the selection after loading lets SelectedIndexChanged apply the encoding again
		/// when the selection actually changes. Setting the same index again raises no event.
		/// </summary>
		public void LoadFile(string fname) {
			currentFileName = fname;
			
			setupFileContain();

			this.sampleEncodingSelector.SelectedIndex = Shared.SharedState.Options.GetEncodingItemIndex(EncodingIndex);
		}

		/// <summary>
		/// On success the grid shows the new file's fields and row count. On any failure the catch
		/// block below resets the title, the info label and the grid, and leaves localProcessor
		/// null.
		/// </summary>
		private void setupFileContain () {
			try {
				System.IO.FileInfo fif = new System.IO.FileInfo(currentFileName);

				System.Text.Encoding encoding = Shared.SharedState.Options.GetEncoding(EncodingIndex);

				if (localProcessor != null)
					localProcessor.CloseFile();

				// A new table object is made for each load, so no state from the previous file
				// carries over.
				localProcessor = new DbfApi.DbfTable();

				// If the handle or the open fails, the error branch below empties the grid, so no
				// columns or rows of the previous file are left.
				if (localProcessor.HasHandle() && localProcessor.OpenFile(currentFileName)) {
					localProcessor.UseEncoding(encoding);

					this.Text = currentFileName;

					// Old columns are cleared before the new field names are added, so columns
					// from a prior file are not mixed in.
					viewGrid.Columns.Clear();

					#pragma warning disable RECS0022

					try {
						for (int i = 0; i < localProcessor.GetFieldCount(); i++) {
							// Column positions follow field positions, so CellValueNeeded can pass
							// the grid's column index straight to GetText.
							viewGrid.Columns.Add("col" + i.ToString(), localProcessor.GetFieldName(i));
						}
					} catch (Exception) {
					}

					// In virtual mode the grid stores no data. RowCount only tells it how many
					// rows to ask for.
					viewGrid.RowCount = localProcessor.RecordCount();

					fileInfo.Text = localProcessor.RecordCount().ToString() + " Rows | " + localProcessor.GetFieldCount().ToString() + " Columns";
				} else {
					// Throwing here sends a failed open into the same reset path as any other
					// error.
					throw new System.IO.IOException("Cannot open " + currentFileName);
				}
			} catch (Exception) {
				fileInfo.Text = @"Error: cannot load file " + currentFileName;
				this.Text = "No file";

				viewGrid.RowCount = 0;
				viewGrid.Columns.Clear();

				if (localProcessor != null && localProcessor.HasHandle())
					localProcessor.CloseFile();

				// Null marks that no file is loaded. CellValueNeeded checks for it and leaves
				// cells empty.
				localProcessor = null;

				viewGrid.Refresh();
			}
		}

		private void sampleEncodingSelector_SelectedIndexChanged(object sender, EventArgs e) {
			// The selector's position is turned back into an encoding key before the lookup.
			EncodingIndex = Shared.SharedState.Options.GetEncodingAt(sampleEncodingSelector.SelectedIndex);

			System.Text.Encoding enc = Shared.SharedState.Options.GetEncoding(EncodingIndex);

			// If no encoding is found, or no file is open, the old encoding stays in place. The
			// grid is refreshed either way.
			if (enc != null && localProcessor != null) {
				localProcessor.UseEncoding(enc);
			}

			viewGrid.Refresh();
		}

		private void viewGrid_CellValueNeeded(object sender, System.Windows.Forms.DataGridViewCellValueEventArgs e) {
			if (localProcessor == null)
				return;
			
			// Each requested cell reloads the record for its row before reading the column text,
			// so values are read one cell at a time straight from the table.
			localProcessor.LoadRecord(e.RowIndex);

			e.Value = localProcessor.GetText(e.ColumnIndex);
		}

		private void viewGrid_RowPostPaint(object sender, System.Windows.Forms.DataGridViewRowPostPaintEventArgs e) {
			System.Windows.Forms.DataGridView dg = sender as System.Windows.Forms.DataGridView;

			string rowNumber = (e.RowIndex + 1).ToString();

			System.Drawing.StringFormat strFormat = new System.Drawing.StringFormat();
			strFormat.Alignment = System.Drawing.StringAlignment.Center;
			strFormat.LineAlignment = System.Drawing.StringAlignment.Center;

			System.Drawing.Size sz = System.Windows.Forms.TextRenderer.MeasureText(rowNumber, this.Font);

			#pragma warning disable RECS0108

			// The header only grows, to the measured width of the number plus 40 pixels. It never
			// shrinks back when shorter numbers are painted.
			if (dg.RowHeadersWidth < sz.Width + 40)
				dg.RowHeadersWidth = sz.Width + 40;

			System.Drawing.Rectangle r = 
				new System.Drawing.Rectangle(
					e.RowBounds.Left,
					e.RowBounds.Top,
					dg.RowHeadersWidth,
					e.RowBounds.Height);

			// Row numbers start at 1 and are centered in a rectangle as wide as the row header.
			e.Graphics.DrawString(rowNumber, 
				this.Font,
				System.Drawing.SystemBrushes.ControlText,
				r,
				strFormat);

			strFormat.Dispose();
		}

		private void PreviewForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e) {
			// Closing the form releases the open table, if any, and clears the field.
			if ((localProcessor != null) && (localProcessor.HasHandle()))
				localProcessor.CloseFile();

			localProcessor = null;
		}

		protected override void Dispose (bool disposing) {
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent () {
			this.viewGrid = new System.Windows.Forms.DataGridView();
			this.containerStrip = new System.Windows.Forms.Panel();
			this.fileInfo = new System.Windows.Forms.Label();
			this.sampleEncodingSelector = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.viewGrid)).BeginInit();
			this.containerStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// viewGrid
			// 
			this.viewGrid.AllowUserToAddRows = false;
			this.viewGrid.AllowUserToDeleteRows = false;
			this.viewGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.viewGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.viewGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.viewGrid.Location = new System.Drawing.Point(0, 0);
			this.viewGrid.Name = "grid";
			this.viewGrid.ReadOnly = true;
			this.viewGrid.Size = new System.Drawing.Size(624, 416);
			this.viewGrid.TabIndex = 3;
			// VirtualMode makes the grid call CellValueNeeded for each cell it shows, instead of
			// holding the values itself.
			this.viewGrid.VirtualMode = true;
			this.viewGrid.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.viewGrid_CellValueNeeded);
			this.viewGrid.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.viewGrid_RowPostPaint);
			// 
			// containerStrip
			// 
			this.containerStrip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.containerStrip.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.containerStrip.Controls.Add(this.fileInfo);
			this.containerStrip.Controls.Add(this.sampleEncodingSelector);
			this.containerStrip.Location = new System.Drawing.Point(0, 417);
			this.containerStrip.Name = "ctrlContainer";
			this.containerStrip.Size = new System.Drawing.Size(624, 26);
			this.containerStrip.TabIndex = 4;
			// 
			// fileInfo
			// 
			this.fileInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.fileInfo.Location = new System.Drawing.Point(324, 3);
			this.fileInfo.Name = "fileInfo";
			this.fileInfo.Size = new System.Drawing.Size(295, 21);
			this.fileInfo.TabIndex = 1;
			this.fileInfo.Text = "-";
			this.fileInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// sampleEncodingSelector
			// 
			this.sampleEncodingSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sampleEncodingSelector.FormattingEnabled = true;
			this.sampleEncodingSelector.Location = new System.Drawing.Point(3, 2);
			this.sampleEncodingSelector.Name = "encodingsList";
			this.sampleEncodingSelector.Size = new System.Drawing.Size(233, 21);
			this.sampleEncodingSelector.TabIndex = 0;
			this.sampleEncodingSelector.SelectedIndexChanged += new System.EventHandler(this.sampleEncodingSelector_SelectedIndexChanged);
			// 
			// PreviewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(624, 442);
			this.Controls.Add(this.containerStrip);
			this.Controls.Add(this.viewGrid);
			this.Name = "dbfPreview";
			this.Text = "dbfPreview";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PreviewForm_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.viewGrid)).EndInit();
			this.containerStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Panel containerStrip;
		private System.Windows.Forms.Label fileInfo;
		private System.Windows.Forms.ComboBox sampleEncodingSelector;
	}
}
