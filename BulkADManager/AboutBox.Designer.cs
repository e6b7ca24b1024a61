using System.Windows.Forms;

namespace BulkADManager
{
	partial class AboutBox
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ProductNameLbl = new System.Windows.Forms.Label();
			this.VersionLbl = new System.Windows.Forms.Label();
			this.CompanyLbl = new System.Windows.Forms.Label();
			this.OkBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ProductNameLbl
			// 
			this.ProductNameLbl.AutoSize = true;
			this.ProductNameLbl.Location = new System.Drawing.Point(12, 15);
			this.ProductNameLbl.Name = "ProductNameLbl";
			this.ProductNameLbl.Size = new System.Drawing.Size(75, 13);
			this.ProductNameLbl.TabIndex = 0;
			// 
			// VersionLbl
			// 
			this.VersionLbl.AutoSize = true;
			this.VersionLbl.Location = new System.Drawing.Point(12, 38);
			this.VersionLbl.Name = "VersionLbl";
			this.VersionLbl.Size = new System.Drawing.Size(75, 13);
			this.VersionLbl.TabIndex = 1;
			// 
			// CompanyLbl
			// 
			this.CompanyLbl.AutoSize = true;
			this.CompanyLbl.Location = new System.Drawing.Point(12, 61);
			this.CompanyLbl.Name = "CompanyLbl";
			this.CompanyLbl.Size = new System.Drawing.Size(75, 13);
			this.CompanyLbl.TabIndex = 2;
			// 
			// OkBtn
			// 
			this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkBtn.Location = new System.Drawing.Point(197, 86);
			this.OkBtn.Name = "OkBtn";
			this.OkBtn.Size = new System.Drawing.Size(75, 23);
			this.OkBtn.TabIndex = 3;
			this.OkBtn.Text = "OK";
			this.OkBtn.UseVisualStyleBackColor = true;
			this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
			// 
			// AboutBox
			// 
			this.AcceptButton = this.OkBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 121);
			this.Controls.Add(this.ProductNameLbl);
			this.Controls.Add(this.VersionLbl);
			this.Controls.Add(this.CompanyLbl);
			this.Controls.Add(this.OkBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Label ProductNameLbl;
		private Label VersionLbl;
		private Label CompanyLbl;
		private Button OkBtn;
	}
}
