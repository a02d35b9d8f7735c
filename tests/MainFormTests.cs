/*
 * Tests _MainForm end to end: they set its private text boxes through reflection, click its
 * buttons, and check the files it writes and the texts of the dialogs it shows. Each test gets a
 * new form and a random temp folder, and Dispose removes both. Click starts a 100 ms timer before
 * it presses a button. While a modal dialog runs its own message loop, Answer fires on each tick
 * and fills in the save dialog's file name, or records the message's text and closes it. Test PDFs
 * have three pages and, when asked for, a two-level outline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.util;
using Xunit;


namespace PDFBookMarkPort.Tests
{
	/// <summary>
	/// Drives the shown _MainForm through its own controls; a Windows Forms timer answers the dialogs they open.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		#region Fields

		private readonly _MainForm _Form = new _MainForm();
		private readonly string _Folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
		/// <summary>
		/// Holds the text of each message or about dialog in the order they appeared; tests compare
		/// the whole list, so an extra or missing dialog fails them.
		/// </summary>
		private readonly List<string> _Messages = new List<string>();
		/// <summary>
		/// The file name typed into the next save dialog; it is null when the click is not expected
		/// to open one.
		/// </summary>
		private string _SaveAs;
		/// <summary>
		/// The file name the save dialog showed before Answer overwrote it.
		/// </summary>
		private string _Proposed;

		#endregion Fields

		#region Constructors

		public MainFormTests()
		{
			Directory.CreateDirectory( this._Folder );
			// The form is shown because PerformClick only clicks a button that can be selected,
			// and that needs a visible form.
			this._Form.Show();
		}

		public void Dispose()
		{
			this._Form.Dispose();
			Directory.Delete( this._Folder, true );
		}

		#endregion Constructors

		#region Export

		[Fact]
		public void ExportWritesNestedBookmarksToXml()
		{
			string xml = Path.Combine( this._Folder, "bookmarks.xml" );
			this.Box( "_SourcePdfBox" ).Text = this.WritePdf( "source.pdf", true );

			// The timer answers the save dialog with xml, which is where the export is expected to
			// write.
			this.Click( "_ExportBookmarkButton", xml );

			Assert.Equal( "source", this._Proposed );
			Assert.Equal( new[] { "已完成导出书签到 " + xml + "。" }, this._Messages );
			Assert.Equal( xml, this.Box( "_BookmarkBox" ).Text );
			// Chapters are the root's direct Title elements, and Page joins the page number and
			// the fit mode. 第二章 on page 2, with 第一节 nested on page 3, gives "2 Fit" with a child
			// at "3 Fit".
			XElement[] chapters = XDocument.Load( xml ).Root.Elements( "Title" ).ToArray();
			Assert.Equal( new[] { "1 Fit", "2 Fit" }, chapters.Select( chapter => ( string ) chapter.Attribute( "Page" ) ) );
			// The chapter's own title is its first text node, because its nested Title element
			// follows that text inside the same element.
			Assert.Equal( "第二章", chapters[1].Nodes().OfType<XText>().First().Value.Trim() );
			Assert.Equal( "第一节", chapters[1].Element( "Title" ).Value );
			Assert.Equal( "3 Fit", ( string ) chapters[1].Element( "Title" ).Attribute( "Page" ) );
		}

		[Fact]
		public void ExportWritesNothingForMissingFileOrPdfWithoutBookmarks()
		{
			string xml = Path.Combine( this._Folder, "bookmarks.xml" );
			this.Box( "_SourcePdfBox" ).Text = Path.Combine( this._Folder, "missing.pdf" );
			// Each of the two cases should produce exactly one message and no XML file.
			this.Click( "_ExportBookmarkButton", xml );
			this.Box( "_SourcePdfBox" ).Text = this.WritePdf( "plain.pdf", false );
			this.Click( "_ExportBookmarkButton", xml );

			Assert.Equal( new[] { "输入文件不存在，请先指定输入文件。", "输入的 PDF 文件没有书签。" }, this._Messages );
			Assert.False( File.Exists( xml ) );
		}

		#endregion Export

		#region Import

		[Fact]
		public void ImportWritesXmlBookmarksIntoNewPdf()
		{
			string target = Path.Combine( this._Folder, "target.pdf" );
			this.Box( "_SourcePdfBox" ).Text = this.WritePdf( "source.pdf", false );
			// One chapter on page 1 with one section on page 3, in the nested Title/Page shape
			// that the export test reads back.
			this.Box( "_BookmarkBox" ).Text = this.WriteXml( "<Title Page=\"1 Fit\" Action=\"GoTo\">第一章<Title Page=\"3 Fit\" Action=\"GoTo\">第一节</Title></Title>" );
			this.Box( "_TargetPdfBox" ).Text = target;

			// No save dialog is expected, because the target path comes from its box.
			this.Click( "_ImportBookmarkButton", null );

			Assert.Equal( new[] { "已完成导入书签到 " + target + "。" }, this._Messages );
			// SimpleBookmark returns each outline entry as a dictionary with Title, Page and, for
			// children, Kids.
			IList<INullValueDictionary<string, object>> outline = SimpleBookmark.GetBookmark( new PdfReader( target ) );
			Assert.Equal( "第一章", outline.Single()["Title"] );
			Assert.Equal( "1 Fit", outline[0]["Page"] );
			INullValueDictionary<string, object> section = ( ( IList<INullValueDictionary<string, object>> ) outline[0]["Kids"] ).Single();
			Assert.Equal( "第一节", section["Title"] );
			Assert.Equal( "3 Fit", section["Page"] );
		}

		[Fact]
		public void ImportRefusesSameNameAndMissingFilesAndReportsErrors()
		{
			string source = this.WritePdf( "source.pdf", false );
			string target = Path.Combine( this._Folder, "target.pdf" );
			long sourceSize = new FileInfo( source ).Length;
			this.Box( "_SourcePdfBox" ).Text = source;
			// A leading space makes the text differ from the source path while it still names the
			// same file.
			this.Box( "_TargetPdfBox" ).Text = " " + source;
			// The refusals are expected before any bookmark is read, so an empty Bookmark root is
			// enough.
			this.Box( "_BookmarkBox" ).Text = this.WriteXml( "" );
			this.Click( "_ImportBookmarkButton", null );
			string folder = Environment.CurrentDirectory;
			// A relative target name resolves against the current directory, so here "source.pdf"
			// names the source file. The old directory is restored straight after the click.
			Environment.CurrentDirectory = this._Folder;
			this.Box( "_TargetPdfBox" ).Text = "source.pdf";
			this.Click( "_ImportBookmarkButton", null );
			Environment.CurrentDirectory = folder;
			// From here the target is valid, so each of the next two refusals comes only from the
			// file that is missing.
			this.Box( "_TargetPdfBox" ).Text = target;
			this.Box( "_SourcePdfBox" ).Text = Path.Combine( this._Folder, "missing.pdf" );
			this.Click( "_ImportBookmarkButton", null );
			this.Box( "_SourcePdfBox" ).Text = source;
			this.Box( "_BookmarkBox" ).Text = Path.Combine( this._Folder, "missing.xml" );
			this.Click( "_ImportBookmarkButton", null );

			Assert.Equal( new[] { "输入 PDF 文件和输出文件的文件名不能相同。", "输入 PDF 文件和输出文件的文件名不能相同。", "输入文件不存在，请先指定输入文件。", "书签文件不存在，请先指定书签文件。" }, this._Messages );
			// The unchanged source size and the absent target show that none of the refused
			// imports wrote anything.
			Assert.Equal( sourceSize, new FileInfo( source ).Length );
			Assert.False( File.Exists( target ) );

			// The bookmark path now names an existing file whose content is not XML, so the import
			// passes every check and then hits a parse error.
			File.WriteAllText( this.Box( "_BookmarkBox" ).Text, "no xml" );
			this.Click( "_ImportBookmarkButton", null );

			Assert.StartsWith( "在导入书签时发生错误：", this._Messages.Last() );
		}

		#endregion Import

		#region Browse, Drag-Drop, About

		[Fact]
		public void BrowseTargetProposesSourceNameDotNewPdf()
		{
			string target = Path.Combine( this._Folder, "copy.pdf" );
			this.Box( "_SourcePdfBox" ).Text = this.WritePdf( "report.pdf", false );

			// The dialog answers with copy.pdf, so the box should hold that name and not the one
			// it proposed.
			this.Click( "_BrowseTargetPdfButton", target );

			Assert.Equal( "report.new.pdf", this._Proposed );
			Assert.Equal( target, this.Box( "_TargetPdfBox" ).Text );
		}

		[Fact]
		public void DropTakesPdfOnPdfBoxesAndXmlOnBookmarkBoxOnly()
		{
			// Each Drop raises DragEnter and then DragDrop with one path. The extension match
			// ignores case, and a wrong extension gives None and leaves the box's text as it was.
			Assert.Equal( DragDropEffects.Link, this.Drop( "_SourcePdfBox", "/a/source.PDF" ) );
			Assert.Equal( DragDropEffects.Link, this.Drop( "_TargetPdfBox", "/a/target.pdf" ) );
			Assert.Equal( DragDropEffects.Link, this.Drop( "_BookmarkBox", "/a/bookmarks.xml" ) );
			Assert.Equal( DragDropEffects.None, this.Drop( "_SourcePdfBox", "/a/bookmarks.xml" ) );
			Assert.Equal( DragDropEffects.None, this.Drop( "_BookmarkBox", "/a/source.pdf" ) );

			Assert.Equal( "/a/source.PDF", this.Box( "_SourcePdfBox" ).Text );
			Assert.Equal( "/a/target.pdf", this.Box( "_TargetPdfBox" ).Text );
			Assert.Equal( "/a/bookmarks.xml", this.Box( "_BookmarkBox" ).Text );
		}

		[Fact]
		public void AboutShowsVersionAndClosesWithItsButton()
		{
			// The about box has no msgbox_text field, so Answer records its labels joined by
			// spaces.
			this.Click( "_AboutButton", null );

			Assert.Contains( "PDF 书签导入导出工具", this._Messages.Single() );
			Assert.Contains( "版本 " + typeof( _MainForm ).Assembly.GetName().Version, this._Messages.Single() );
		}

		#endregion Browse, Drag-Drop, About

		#region Helpers

		private TextBox Box( string name )
		{
			return ( TextBox ) this.Field( name );
		}

		private Control Field( string name )
		{
			// GetField returns null for an unknown name, so a misspelt field makes GetValue throw.
			return ( Control ) typeof( _MainForm ).GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( this._Form );
		}

		/// <summary>Clicks the button while a timer answers each dialog it opens; a save dialog is given saveAs.</summary>
		private void Click( string button, string saveAs )
		{
			// The name is stored before the click because Answer reads it later, on a timer tick,
			// while PerformClick is still inside the dialog's modal loop.
			this._SaveAs = saveAs;
			using( Timer timer = new Timer() )
			{
				// The timer keeps ticking until it is disposed, so a dialog opened after another
				// one is still answered. Disposing at the end of the using block stops it once the
				// click returns.
				timer.Interval = 100;
				timer.Tick += this.Answer;
				timer.Start();
				( ( Button ) this.Field( button ) ).PerformClick();
			}
		}

		private void Answer( object sender, EventArgs e )
		{
			// ToArray takes a snapshot because answering a dialog closes it, which changes
			// OpenForms during the loop; the main form and hidden forms are skipped.
			foreach( Form dialog in Application.OpenForms.Cast<Form>().Where( form => form != this._Form && form.Visible ).ToArray() )
			{
				List<Control> controls = All( dialog ).ToList();
				// A save dialog is recognised by a button labelled Save, and its file name box by
				// the editable DropDown combo box.
				Button save = controls.OfType<Button>().FirstOrDefault( button => button.Text == "Save" );
				if( save != null )
				{
					ComboBox fileName = controls.OfType<ComboBox>().First( box => box.DropDownStyle == ComboBoxStyle.DropDown );
					this._Proposed = fileName.Text;
					fileName.Text = this._SaveAs;
					save.PerformClick();
					// This keeps the save dialog from also being recorded as a message.
					continue;
				}

				// Message boxes keep their text in a private msgbox_text field; any other dialog
				// falls back to the text of its labels.
				FieldInfo text = dialog.GetType().GetField( "msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance );
				this._Messages.Add( text != null ? ( string ) text.GetValue( dialog ) : string.Join( " ", controls.OfType<Label>().Select( label => label.Text ) ) );
				( ( Button ) dialog.AcceptButton ).PerformClick();
			}
		}

		private static IEnumerable<Control> All( Control parent )
		{
			// Depth-first with each child before its own descendants, so controls inside nested
			// containers are found too.
			return parent.Controls.Cast<Control>().SelectMany( child => new[] { child }.Concat( All( child ) ) );
		}

		/// <summary>Drags a file over the box and drops it there; returns the effect the box gave.</summary>
		private DragDropEffects Drop( string box, string file )
		{
			// Effect starts as None and the allowed effects as All, so the box's handlers alone
			// decide the result, and the same args object is passed on to DragDrop.
			DragEventArgs e = new DragEventArgs( new DataObject( DataFormats.FileDrop, new string[] { file } ), 0, 0, 0, DragDropEffects.All, DragDropEffects.None );
			// These handlers are protected on Control, so reflection raises the box's events
			// without a real drag.
			foreach( string raise in new[] { "OnDragEnter", "OnDragDrop" } )
				typeof( Control ).GetMethod( raise, BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( this.Field( box ), new object[] { e } );
			return e.Effect;
		}

		private string WritePdf( string name, bool withBookmarks )
		{
			string path = Path.Combine( this._Folder, name );
			Document document = new Document();
			PdfWriter writer = PdfWriter.GetInstance( document, new FileStream( path, FileMode.Create ) );
			document.Open();
			// Three pages, so outline entries can point at pages 1 to 3.
			for( int page = 1; page <= 3; page++ )
			{
				document.NewPage();
				document.Add( new Paragraph( "Page " + page ) );
			}
			if( withBookmarks )
			{
				// Entries added to RootOutline are chapters, and 第一节 hangs under 第二章, which gives
				// the two-level outline the export test reads.
				PdfOutline root = writer.DirectContent.RootOutline;
				new PdfOutline( root, PdfAction.GotoLocalPage( 1, new PdfDestination( PdfDestination.FIT ), writer ), "第一章" );
				PdfOutline chapter = new PdfOutline( root, PdfAction.GotoLocalPage( 2, new PdfDestination( PdfDestination.FIT ), writer ), "第二章" );
				new PdfOutline( chapter, PdfAction.GotoLocalPage( 3, new PdfDestination( PdfDestination.FIT ), writer ), "第一节" );
			}
			document.Close();
			return path;
		}

		private string WriteXml( string titles )
		{
			// The file name is always the same, so a later call would overwrite an earlier one;
			// the titles are wrapped in a Bookmark root.
			string path = Path.Combine( this._Folder, "bookmarks.xml" );
			File.WriteAllText( path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Bookmark>" + titles + "</Bookmark>" );
			return path;
		}

		#endregion Helpers
	}
}
