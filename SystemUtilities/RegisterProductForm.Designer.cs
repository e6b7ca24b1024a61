using System.Windows.Forms;

namespace SystemUtilities
{
	partial class RegisterProductForm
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
			this.CodeLbl = new System.Windows.Forms.Label();
			this.CodeEditBox = new System.Windows.Forms.TextBox();
			this.RegisterBtn = new System.Windows.Forms.Button();
			this.PurchaseBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// CodeLbl
			// 
			this.CodeLbl.AutoSize = true;
			this.CodeLbl.Location = new System.Drawing.Point(12, 15);
			this.CodeLbl.Name = "CodeLbl";
			this.CodeLbl.Size = new System.Drawing.Size(96, 13);
			this.CodeLbl.TabIndex = 0;
			this.CodeLbl.Text = "Registration code:";
			// 
			// CodeEditBox
			// 
			this.CodeEditBox.Location = new System.Drawing.Point(12, 34);
			this.CodeEditBox.Name = "CodeEditBox";
			this.CodeEditBox.Size = new System.Drawing.Size(304, 20);
			this.CodeEditBox.TabIndex = 1;
			// 
			// RegisterBtn
			// 
			this.RegisterBtn.Location = new System.Drawing.Point(79, 64);
			this.RegisterBtn.Name = "RegisterBtn";
			this.RegisterBtn.Size = new System.Drawing.Size(75, 23);
			this.RegisterBtn.TabIndex = 2;
			this.RegisterBtn.Text = "Register";
			this.RegisterBtn.UseVisualStyleBackColor = true;
			this.RegisterBtn.Click += new System.EventHandler(this.RegisterBtn_Click);
			// 
			// PurchaseBtn
			// 
			this.PurchaseBtn.Location = new System.Drawing.Point(160, 64);
			this.PurchaseBtn.Name = "PurchaseBtn";
			this.PurchaseBtn.Size = new System.Drawing.Size(75, 23);
			this.PurchaseBtn.TabIndex = 3;
			this.PurchaseBtn.Text = "Purchase";
			this.PurchaseBtn.UseVisualStyleBackColor = true;
			this.PurchaseBtn.Click += new System.EventHandler(this.PurchaseBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Location = new System.Drawing.Point(241, 64);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(75, 23);
			this.CancelBtn.TabIndex = 4;
			this.CancelBtn.Text = "Cancel";
			this.CancelBtn.UseVisualStyleBackColor = true;
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// RegisterProductForm
			// 
			this.AcceptButton = this.RegisterBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(328, 99);
			this.Controls.Add(this.CodeLbl);
			this.Controls.Add(this.CodeEditBox);
			this.Controls.Add(this.RegisterBtn);
			this.Controls.Add(this.PurchaseBtn);
			this.Controls.Add(this.CancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegisterProductForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Register Product";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Label CodeLbl;
		private TextBox CodeEditBox;
		private Button RegisterBtn;
		private Button PurchaseBtn;
		private Button CancelBtn;
	}
}
