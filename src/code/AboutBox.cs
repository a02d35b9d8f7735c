/*
 * Shows a fixed-size dialog with the product name and the assembly version. The single OK button
 * is both the accept and the cancel button, so Enter and Esc both close the dialog with
 * DialogResult.OK.
 */
using System.Windows.Forms;


namespace PDFBookMarkPort
{
	/// <summary>
	/// The about box: the program's name and version.
	/// </summary>
	public class AboutBox : Form
	{
		#region Fields

		private System.Windows.Forms.Label _ProductLabel;
		private System.Windows.Forms.Label _VersionLabel;
		private System.Windows.Forms.Button _OkButton;

		private System.ComponentModel.IContainer components = null;

		#endregion Fields

		#region Constructors

		public AboutBox()
		{
			InitializeComponent();
			// This runs after InitializeComponent because the label exists only then, and the
			// designer leaves its text empty.
			this._VersionLabel.Text = "版本 " + typeof( AboutBox ).Assembly.GetName().Version;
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

		private void InitializeComponent()
		{
			this._ProductLabel = new System.Windows.Forms.Label();
			this._VersionLabel = new System.Windows.Forms.Label();
			this._OkButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _ProductLabel
			// 
			this._ProductLabel.AutoSize = true;
			this._ProductLabel.Location = new System.Drawing.Point( 12, 12 );
			this._ProductLabel.Name = "_ProductLabel";
			this._ProductLabel.TabIndex = 0;
			this._ProductLabel.Text = "PDF 书签导入导出工具";
			// 
			// _VersionLabel
			// 
			this._VersionLabel.AutoSize = true;
			this._VersionLabel.Location = new System.Drawing.Point( 12, 36 );
			this._VersionLabel.Name = "_VersionLabel";
			this._VersionLabel.TabIndex = 1;
			// 
			// _OkButton
			// 
			this._OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._OkButton.Location = new System.Drawing.Point( 197, 64 );
			this._OkButton.Name = "_OkButton";
			this._OkButton.Size = new System.Drawing.Size( 75, 23 );
			this._OkButton.TabIndex = 2;
			this._OkButton.Text = "确定";
			this._OkButton.UseVisualStyleBackColor = true;
			// 
			// AboutBox
			// 
			this.AcceptButton = this._OkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._OkButton;
			this.ClientSize = new System.Drawing.Size( 284, 99 );
			this.Controls.Add( this._OkButton );
			this.Controls.Add( this._VersionLabel );
			this.Controls.Add( this._ProductLabel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "关于本程序";
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion Windows Form Designer generated code
	}
}
