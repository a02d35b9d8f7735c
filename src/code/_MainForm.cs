/*
 * A Windows Forms window that copies a PDF's outline (bookmark tree) out to an XML file and writes
 * an XML outline into a new copy of a PDF, using iTextSharp's SimpleBookmark. Three text boxes
 * hold the source PDF, bookmark XML and output PDF paths. They are filled by browse dialogs, by
 * drag-and-drop, or, for the bookmark box, by a successful export. Export and import each check
 * their paths first, and every result or problem is reported in a message box rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using System.util;


namespace PDFBookMarkPort
{
	/// <summary>
	/// The form class.
	/// </summary>
    public class _MainForm : Form
    {
		#region Fields

		private System.Windows.Forms.OpenFileDialog _OpenPdfBox;
		private System.Windows.Forms.Button _ExportBookmarkButton;
		private System.Windows.Forms.Button _BrowseSourcePdfButton;
		private System.Windows.Forms.SaveFileDialog _SaveBookmarkBox;
		private System.Windows.Forms.Button _ImportBookmarkButton;
		private System.Windows.Forms.OpenFileDialog _OpenBookmarkBox;
		private System.Windows.Forms.Button _BrowseTargetPdfButton;
		private System.Windows.Forms.SaveFileDialog _SavePdfBox;
		private System.Windows.Forms.TextBox _SourcePdfBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _TargetPdfBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox _BookmarkBox;
		private System.Windows.Forms.Button _BrowseBookmarkButton;
		private System.Windows.Forms.Button _AboutButton;

		/// <summary>
		/// Designer container released in Dispose. The controls above are children of the form and
		/// are disposed through base.Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#endregion Fields

		#region Constructors

		public _MainForm()
        {
            InitializeComponent();
        }

		#endregion Constructors

        #region Dispose

        protected override void Dispose( bool disposing )
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose
        
		#region Windows Form Designer generated code

		/// <summary>
		/// Designer setup. AcceptButton makes Enter run export. The source and target boxes share
		/// the ".pdf" drag handlers, while the bookmark box uses the ".xml" ones.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( _MainForm ) );
			this._OpenPdfBox = new System.Windows.Forms.OpenFileDialog();
			this._ExportBookmarkButton = new System.Windows.Forms.Button();
			this._BrowseSourcePdfButton = new System.Windows.Forms.Button();
			this._SaveBookmarkBox = new System.Windows.Forms.SaveFileDialog();
			this._ImportBookmarkButton = new System.Windows.Forms.Button();
			this._OpenBookmarkBox = new System.Windows.Forms.OpenFileDialog();
			this._BrowseTargetPdfButton = new System.Windows.Forms.Button();
			this._SavePdfBox = new System.Windows.Forms.SaveFileDialog();
			this._SourcePdfBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this._TargetPdfBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this._BookmarkBox = new System.Windows.Forms.TextBox();
			this._BrowseBookmarkButton = new System.Windows.Forms.Button();
			this._AboutButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _OpenPdfBox
			// 
			this._OpenPdfBox.Filter = "PDF Files|*.pdf";
			this._OpenPdfBox.Title = "打开 PDF 源文件";
			// 
			// _ExportBookmarkButton
			// 
			this._ExportBookmarkButton.Location = new System.Drawing.Point( 479, 36 );
			this._ExportBookmarkButton.Name = "_ExportBookmarkButton";
			this._ExportBookmarkButton.Size = new System.Drawing.Size( 118, 23 );
			this._ExportBookmarkButton.TabIndex = 0;
			this._ExportBookmarkButton.Text = "导出 XML 书签(&C)";
			this._ExportBookmarkButton.UseVisualStyleBackColor = true;
			this._ExportBookmarkButton.Click += new System.EventHandler( this._ExportBookmarkButton_Click );
			// 
			// _BrowseSourcePdfButton
			// 
			this._BrowseSourcePdfButton.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this._BrowseSourcePdfButton.Location = new System.Drawing.Point( 522, 7 );
			this._BrowseSourcePdfButton.Name = "_BrowseSourcePdfButton";
			this._BrowseSourcePdfButton.Size = new System.Drawing.Size( 75, 23 );
			this._BrowseSourcePdfButton.TabIndex = 1;
			this._BrowseSourcePdfButton.Text = "浏览...";
			this._BrowseSourcePdfButton.UseVisualStyleBackColor = true;
			this._BrowseSourcePdfButton.Click += new System.EventHandler( this._BrowseSourcePdfButton_Click );
			// 
			// _SaveBookmarkBox
			// 
			this._SaveBookmarkBox.Filter = "XML Files|*.xml";
			this._SaveBookmarkBox.Title = "保存 XML 书签文件";
			// 
			// _ImportBookmarkButton
			// 
			this._ImportBookmarkButton.Location = new System.Drawing.Point( 477, 123 );
			this._ImportBookmarkButton.Name = "_ImportBookmarkButton";
			this._ImportBookmarkButton.Size = new System.Drawing.Size( 120, 23 );
			this._ImportBookmarkButton.TabIndex = 3;
			this._ImportBookmarkButton.Text = "导入 PDF 书签(&R)";
			this._ImportBookmarkButton.UseVisualStyleBackColor = true;
			this._ImportBookmarkButton.Click += new System.EventHandler( this._ImportBookmarkButton_Click );
			// 
			// _OpenBookmarkBox
			// 
			this._OpenBookmarkBox.Filter = "XML 文件(*.xml)|*.xml";
			this._OpenBookmarkBox.Title = "打开 XML 书签文件";
			// 
			// _BrowseTargetPdfButton
			// 
			this._BrowseTargetPdfButton.Location = new System.Drawing.Point( 522, 94 );
			this._BrowseTargetPdfButton.Name = "_BrowseTargetPdfButton";
			this._BrowseTargetPdfButton.Size = new System.Drawing.Size( 75, 23 );
			this._BrowseTargetPdfButton.TabIndex = 1;
			this._BrowseTargetPdfButton.Text = "浏览...";
			this._BrowseTargetPdfButton.UseVisualStyleBackColor = true;
			this._BrowseTargetPdfButton.Click += new System.EventHandler( this._BrowseTargetPdfButton_Click );
			// 
			// _SavePdfBox
			// 
			this._SavePdfBox.Filter = "PDF Files|*.pdf";
			this._SavePdfBox.Title = "PDF 文件副本另存";
			// 
			// _SourcePdfBox
			// 
			this._SourcePdfBox.AllowDrop = true;
			this._SourcePdfBox.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) 
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this._SourcePdfBox.Location = new System.Drawing.Point( 107, 9 );
			this._SourcePdfBox.Name = "_SourcePdfBox";
			this._SourcePdfBox.Size = new System.Drawing.Size( 409, 21 );
			this._SourcePdfBox.TabIndex = 5;
			this._SourcePdfBox.DragDrop += new System.Windows.Forms.DragEventHandler( this._PdfBox_DragDrop );
			this._SourcePdfBox.DragEnter += new System.Windows.Forms.DragEventHandler( this._PdfBox_DragEnter );
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point( 12, 12 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 89, 12 );
			this.label1.TabIndex = 6;
			this.label1.Text = "PDF 原始文件：";
			// 
			// _TargetPdfBox
			// 
			this._TargetPdfBox.AllowDrop = true;
			this._TargetPdfBox.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) 
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this._TargetPdfBox.Location = new System.Drawing.Point( 107, 96 );
			this._TargetPdfBox.Name = "_TargetPdfBox";
			this._TargetPdfBox.Size = new System.Drawing.Size( 409, 21 );
			this._TargetPdfBox.TabIndex = 5;
			this._TargetPdfBox.DragDrop += new System.Windows.Forms.DragEventHandler( this._PdfBox_DragDrop );
			this._TargetPdfBox.DragEnter += new System.Windows.Forms.DragEventHandler( this._PdfBox_DragEnter );
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point( 12, 99 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 89, 12 );
			this.label2.TabIndex = 6;
			this.label2.Text = "PDF 输出文件：";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point( 12, 70 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 89, 12 );
			this.label3.TabIndex = 6;
			this.label3.Text = "PDF 书签文件：";
			// 
			// _BookmarkBox
			// 
			this._BookmarkBox.AllowDrop = true;
			this._BookmarkBox.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) 
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this._BookmarkBox.Location = new System.Drawing.Point( 107, 65 );
			this._BookmarkBox.Name = "_BookmarkBox";
			this._BookmarkBox.Size = new System.Drawing.Size( 409, 21 );
			this._BookmarkBox.TabIndex = 5;
			this._BookmarkBox.DragDrop += new System.Windows.Forms.DragEventHandler( this._BookmarkBox_DragDrop );
			this._BookmarkBox.DragEnter += new System.Windows.Forms.DragEventHandler( this._BookmarkBox_DragEnter );
			// 
			// _BrowseBookmarkButton
			// 
			this._BrowseBookmarkButton.Location = new System.Drawing.Point( 522, 65 );
			this._BrowseBookmarkButton.Name = "_BrowseBookmarkButton";
			this._BrowseBookmarkButton.Size = new System.Drawing.Size( 75, 23 );
			this._BrowseBookmarkButton.TabIndex = 1;
			this._BrowseBookmarkButton.Text = "浏览...";
			this._BrowseBookmarkButton.UseVisualStyleBackColor = true;
			this._BrowseBookmarkButton.Click += new System.EventHandler( this._BrowseBookmarkButton_Click );
			// 
			// _AboutButton
			// 
			this._AboutButton.Location = new System.Drawing.Point( 12, 143 );
			this._AboutButton.Name = "_AboutButton";
			this._AboutButton.Size = new System.Drawing.Size( 75, 23 );
			this._AboutButton.TabIndex = 7;
			this._AboutButton.Text = "关于本程序";
			this._AboutButton.UseVisualStyleBackColor = true;
			this._AboutButton.Click += new System.EventHandler( this._AboutButton_Click );
			// 
			// _MainForm
			// 
			this.AcceptButton = this._ExportBookmarkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 609, 178 );
			this.Controls.Add( this._AboutButton );
			this.Controls.Add( this.label3 );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this._BookmarkBox );
			this.Controls.Add( this._TargetPdfBox );
			this.Controls.Add( this._SourcePdfBox );
			this.Controls.Add( this._ImportBookmarkButton );
			this.Controls.Add( this._BrowseBookmarkButton );
			this.Controls.Add( this._BrowseTargetPdfButton );
			this.Controls.Add( this._BrowseSourcePdfButton );
			this.Controls.Add( this._ExportBookmarkButton );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ( ( System.Drawing.Icon ) ( resources.GetObject( "$this.Icon" ) ) );
			this.MaximizeBox = false;
			this.Name = "_MainForm";
			this.Text = "PDF 书签导入导出工具";
			this.ResumeLayout( false );
			this.PerformLayout();
		}

        #endregion Windows Form Designer generated code


        #region Windows Handlers

		#region Click
		
        private void _ExportBookmarkButton_Click( object sender, EventArgs e )
        {
            if( File.Exists( _SourcePdfBox.Text ) == false )
            {
                MessageBox.Show( "输入文件不存在，请先指定输入文件。", this.Text );
                return;
            }

            // Suggests the source's base name for the XML file, e.g. "C:\docs\book.pdf" becomes
            // "book".
            this._SaveBookmarkBox.FileName	= Path.GetFileNameWithoutExtension( this._SourcePdfBox.Text );
            if( this._SaveBookmarkBox.ShowDialog() != DialogResult.OK )
                return;

            // The outline comes back as a list of top-level entries. A null or empty list means
            // the PDF has no bookmarks, and nothing is written in that case.
            IList<INullValueDictionary<string, object>> bookmark = SimpleBookmark.GetBookmark( new PdfReader( this._SourcePdfBox.Text ) );

			if( bookmark == null || bookmark.Count == 0 )
			{
				MessageBox.Show( "输入的 PDF 文件没有书签。", this.Text );
				return;
			}

			// The file is overwritten, not appended. The encoding name passed to ExportToXml
			// matches the writer's UTF-8 encoding.
			using( TextWriter tw = new StreamWriter( this._SaveBookmarkBox.FileName, false, Encoding.UTF8 ) )
			{
				SimpleBookmark.ExportToXml( bookmark, tw, "utf-8", false );
			}

            // Only an empty bookmark box is filled, so a path the user already chose is kept.
            // Otherwise the next import uses the file just exported.
            if( this._BookmarkBox.Text.Length == 0 )
            	this._BookmarkBox.Text = this._SaveBookmarkBox.FileName;

            MessageBox.Show( "已完成导出书签到 " + this._SaveBookmarkBox.FileName + "。", this.Text );
        }

        private void _ImportBookmarkButton_Click( object sender, EventArgs e )
        {
            // Rejects an output path equal to the source, first by trimmed text, then, when both
            // files exist, by full path. The full-path comparison ignores case where the separator
            // is a backslash. This is needed because the output stream below is created, and
            // truncates its file, before the source is read.
            if( this._TargetPdfBox.Text.Trim() == this._SourcePdfBox.Text.Trim()
                || File.Exists( this._TargetPdfBox.Text ) && File.Exists( this._SourcePdfBox.Text )
                    && String.Equals( Path.GetFullPath( this._TargetPdfBox.Text ), Path.GetFullPath( this._SourcePdfBox.Text ),
                        Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal ) )
            {
                MessageBox.Show( "输入 PDF 文件和输出文件的文件名不能相同。", this.Text );
                return;
            }
            if( File.Exists( this._SourcePdfBox.Text ) == false )
            {
                MessageBox.Show( "输入文件不存在，请先指定输入文件。", this.Text );
                return;
            }
            if( File.Exists( this._BookmarkBox.Text ) == false )
            {
                MessageBox.Show( "书签文件不存在，请先指定书签文件。", this.Text );
                return;
            }

            try
            {
                // FileMode.Create creates the output or empties an existing one.
                using( Stream stream = new FileStream( this._TargetPdfBox.Text, FileMode.Create ) )
                {
                    PdfStamper ps = new PdfStamper( new PdfReader( this._SourcePdfBox.Text ), stream );
                    using( TextReader tr = new StreamReader( this._BookmarkBox.Text ) )
                    {
                        // The outline parsed from the XML replaces the PDF's outline. Close writes
                        // the stamped PDF into the stream, so it must run before the stream is
                        // disposed.
                        ps.Outlines = SimpleBookmark.ImportFromXml( tr );
                        ps.Close();
                    }
                }

                MessageBox.Show( "已完成导入书签到 " + this._TargetPdfBox.Text + "。", this.Text );
            }
            catch( Exception exp )
            {
                // Parse, read and write failures from the block above all end here and are shown
                // with a stop icon.
                MessageBox.Show( "在导入书签时发生错误：" + exp.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop );
            }
        }

		#endregion

		#region Click - Browse

		/// <summary>
		/// Pre-fills the open dialog with the source's base name so a bookmark file named after the
		/// PDF is easy to pick.
		/// </summary>
		private void _BrowseBookmarkButton_Click( object sender, EventArgs e )
		{
			if( this._SourcePdfBox.Text.Length > 0 ) 
				this._OpenBookmarkBox.FileName = Path.GetFileNameWithoutExtension( this._SourcePdfBox.Text );

			if ( this._OpenBookmarkBox.ShowDialog() == DialogResult.OK )
			{
				this._BookmarkBox.Text = this._OpenBookmarkBox.FileName;
			}
		}

		/// <summary>
		/// The dialog's suggested name comes from the current target if one is set. Otherwise it
		/// comes from an existing source, e.g. "book.pdf" becomes "book.new.pdf". If neither
		/// applies, the dialog keeps its previous name.
		/// </summary>
		private void _BrowseTargetPdfButton_Click( object sender, EventArgs e )
        {
			if ( this._TargetPdfBox.Text.Length > 0 )
			{
				this._SavePdfBox.FileName = this._TargetPdfBox.Text;
			}
			else if ( this._SourcePdfBox.Text.Length > 0 && File.Exists( this._SourcePdfBox.Text ) == true )
			{
				this._SavePdfBox.FileName = Path.GetFileNameWithoutExtension( this._SourcePdfBox.Text ) + ".new.pdf";
			}

			if ( this._SavePdfBox.ShowDialog() == DialogResult.OK )
			{
				this._TargetPdfBox.Text = this._SavePdfBox.FileName;
			}
        }

        private void _BrowseSourcePdfButton_Click( object sender, EventArgs e )
        {
			if ( this._SourcePdfBox.Text.Length > 0 )
			{
				this._OpenPdfBox.FileName = this._SourcePdfBox.Text;
			}

			if ( this._OpenPdfBox.ShowDialog() == DialogResult.OK )
			{
				this._SourcePdfBox.Text = this._OpenPdfBox.FileName;
			}
				
        }

		#endregion
		
		#region Click - About

		/// <summary>
		/// The using block disposes the about dialog once its modal ShowDialog returns.
		/// </summary>
		private void _AboutButton_Click( object sender, EventArgs e )
        {
            using ( AboutBox aboutBox = new AboutBox() )
            {
                aboutBox.ShowDialog();
            }
        }

		#endregion

		#region Drag-Drop
		
		private void _PdfBox_DragEnter( object sender, DragEventArgs e )
		{
			FeedbackDragFileOver( ".pdf", e );
		}

		/// <summary>
		/// Only the first dropped file is checked, by a case-insensitive extension match. Dropping
		/// "a.pdf" and "b.xml" together onto a PDF box is therefore accepted. When there is no
		/// match, Effect is not set here, and the drop is refused.
		/// </summary>
		private static void FeedbackDragFileOver( string fileExtension, DragEventArgs e )
		{
			if ( e.Data.GetDataPresent( DataFormats.FileDrop ) == true
					&& ( ( ( string[] ) e.Data.GetData( DataFormats.FileDrop ) )[0] ).EndsWith( fileExtension, 
																								StringComparison.InvariantCultureIgnoreCase ) == true )
			{
				e.Effect = DragDropEffects.Link;
			}
		}

		private void _PdfBox_DragDrop( object sender, DragEventArgs e )
		{
			DropFileOver( ".pdf", sender, e );
		}

		/// <summary>
		/// Repeats the first-file extension test on drop and writes that path into the text box
		/// that raised the event. The handlers are attached only to text boxes, which makes the
		/// cast hold.
		/// </summary>
		private static void DropFileOver( string fileExtension, object sender, DragEventArgs e )
		{
			if ( e.Data.GetDataPresent( DataFormats.FileDrop ) == true )
			{
				string[] files = ( string[] ) e.Data.GetData( DataFormats.FileDrop );

				string file = files[0];

				if ( file.EndsWith( fileExtension, StringComparison.InvariantCultureIgnoreCase ) == true )
				{
					( ( TextBox ) sender ).Text = file;
				}
			}
		}

		/// <summary>
		/// The bookmark box reuses the shared drag logic with ".xml".
		/// </summary>
		private void _BookmarkBox_DragEnter( object sender, DragEventArgs e )
		{
			FeedbackDragFileOver( ".xml", e );
		}

		private void _BookmarkBox_DragDrop( object sender, DragEventArgs e )
		{
			DropFileOver( ".xml", sender, e );
		}

		#endregion

		#endregion
    }
}
