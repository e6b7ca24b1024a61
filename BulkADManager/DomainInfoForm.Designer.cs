using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace BulkADManager
{
	partial class DomainInfoForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DomainInfoForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.DomainNameComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.UserNameEditBox = new System.Windows.Forms.TextBox();
            this.DCAddressLbl = new System.Windows.Forms.Label();
            this.DCAddressEditBox = new System.Windows.Forms.TextBox();
            this.UserPasswordLbl = new System.Windows.Forms.Label();
            this.UserNameLbl = new System.Windows.Forms.Label();
            this.UserPasswordEditBox = new System.Windows.Forms.TextBox();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.OkBtn = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.DomainNameComboBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.UserNameEditBox);
            this.groupBox1.Controls.Add(this.DCAddressLbl);
            this.groupBox1.Controls.Add(this.DCAddressEditBox);
            this.groupBox1.Controls.Add(this.UserPasswordLbl);
            this.groupBox1.Controls.Add(this.UserNameLbl);
            this.groupBox1.Controls.Add(this.UserPasswordEditBox);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(304, 122);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Additional information";
            // 
            // DomainNameComboBox
            // 
            this.DomainNameComboBox.FormattingEnabled = true;
            this.DomainNameComboBox.Location = new System.Drawing.Point(150, 41);
            this.DomainNameComboBox.Name = "DomainNameComboBox";
            this.DomainNameComboBox.Size = new System.Drawing.Size(148, 21);
            this.DomainNameComboBox.TabIndex = 1;
            this.DomainNameComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UserPasswordEditBox_KeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "User name:";
            // 
            // UserNameEditBox
            // 
            this.UserNameEditBox.Location = new System.Drawing.Point(150, 67);
            this.UserNameEditBox.Name = "UserNameEditBox";
            this.UserNameEditBox.Size = new System.Drawing.Size(148, 20);
            this.UserNameEditBox.TabIndex = 2;
            this.UserNameEditBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UserPasswordEditBox_KeyDown);
            // 
            // DCAddressLbl
            // 
            this.DCAddressLbl.AutoSize = true;
            this.DCAddressLbl.Location = new System.Drawing.Point(6, 19);
            this.DCAddressLbl.Name = "DCAddressLbl";
            this.DCAddressLbl.Size = new System.Drawing.Size(133, 13);
            this.DCAddressLbl.TabIndex = 5;
            this.DCAddressLbl.Text = "Domain Controller address:";
            // 
            // DCAddressEditBox
            // 
            this.DCAddressEditBox.Location = new System.Drawing.Point(150, 16);
            this.DCAddressEditBox.Name = "DCAddressEditBox";
            this.DCAddressEditBox.Size = new System.Drawing.Size(148, 20);
            this.DCAddressEditBox.TabIndex = 0;
            this.DCAddressEditBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UserPasswordEditBox_KeyDown);
            // 
            // UserPasswordLbl
            // 
            this.UserPasswordLbl.AutoSize = true;
            this.UserPasswordLbl.Location = new System.Drawing.Point(6, 90);
            this.UserPasswordLbl.Name = "UserPasswordLbl";
            this.UserPasswordLbl.Size = new System.Drawing.Size(80, 13);
            this.UserPasswordLbl.TabIndex = 3;
            this.UserPasswordLbl.Text = "User password:";
            // 
            // UserNameLbl
            // 
            this.UserNameLbl.AutoSize = true;
            this.UserNameLbl.Location = new System.Drawing.Point(6, 41);
            this.UserNameLbl.Name = "UserNameLbl";
            this.UserNameLbl.Size = new System.Drawing.Size(75, 13);
            this.UserNameLbl.TabIndex = 2;
            this.UserNameLbl.Text = "Domain name:";
            // 
            // UserPasswordEditBox
            // 
            this.UserPasswordEditBox.Location = new System.Drawing.Point(150, 93);
            this.UserPasswordEditBox.Name = "UserPasswordEditBox";
            this.UserPasswordEditBox.Size = new System.Drawing.Size(148, 20);
            this.UserPasswordEditBox.TabIndex = 3;
            this.UserPasswordEditBox.UseSystemPasswordChar = true;
            this.UserPasswordEditBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UserPasswordEditBox_KeyDown);
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(181, 139);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 5;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // OkBtn
            // 
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Location = new System.Drawing.Point(100, 139);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(75, 23);
            this.OkBtn.TabIndex = 4;
            this.OkBtn.Text = "Ok";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // DomainInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(328, 169);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DomainInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Domain Information";
            this.Shown += new System.EventHandler(this.DomainInfoForm_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

		private GroupBox groupBox1;
		private Label DCAddressLbl;
		private TextBox DCAddressEditBox;
		private Label UserPasswordLbl;
		private Label UserNameLbl;
		private TextBox UserPasswordEditBox;
		private Button CancelBtn;
		private Button OkBtn;
        private Label label1;
        private TextBox UserNameEditBox;
		private bool m_initialized = false;
		public bool needAskDomainInfo
		{
			get
			{
				if (m_needAskDomainInfo)
				{
					if (!m_systemInfo.isMachineInDomain)
					{
						MessageBox.Show(this, "Your machine is not in any domain. Please specify the additional information about domain you want to join.", "Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
						m_needAskDomainInfo = false;
						return true;
					}
					else 
					{
						if (m_systemInfo.domainControllerInfo != null && m_systemInfo.domainControllerInfo.domainControllerAddress == "")
						{
							m_needAskDomainInfo = false;
							return true;
						}
					}
				}
				return false;
			}
			set { m_needAskDomainInfo = value; }
		}
		private bool m_needAskDomainInfo = true;
		private SystemUtilities.SystemInfo m_systemInfo = new SystemUtilities.SystemInfo();

        private ComboBox DomainNameComboBox;
		public string DCAddress
		{
			get
			{
				RetrieveDomainInfo();
				return DCAddressEditBox.Text;
			}
		}

		public string DomainUserPassword
		{
			get 
			{ 
				RetrieveDomainInfo();
				return UserPasswordEditBox.Text; 
			}
		}

		public string DomainUserName
		{
			get 
			{
				RetrieveDomainInfo();
                return UserNameEditBox.Text; 
			}
		}

        public string DomainName
        {
            get
            {
                RetrieveDomainInfo();
                return DomainNameComboBox.Text;
            }
        }	
	}
}
