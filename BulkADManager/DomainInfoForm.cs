/*
 * Dialog that collects a domain controller address, domain name, user name and password, filling
 * defaults from the local machine's domain membership when first shown or first read.
 */
using System;
using System.Windows.Forms;

namespace BulkADManager
{
	public partial class DomainInfoForm : Form
	{
		#region Constructor/Destructor
		public DomainInfoForm()
		{
			InitializeComponent();
		} 
		#endregion

		#region Events

		private void OkBtn_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void CancelBtn_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void DomainInfoForm_Shown(object sender, EventArgs e)
		{
			RetrieveDomainInfo();
			DCAddressEditBox.Focus();
		}		
		#endregion

		#region Private functions
		/// <summary>
		/// Runs at most once, and not at all when the machine is outside a domain, so later calls
		/// from the property getters never overwrite what the user typed.
		/// </summary>
		private void RetrieveDomainInfo()
		{
			if (m_initialized || !m_systemInfo.isMachineInDomain)
				return;
			DomainNameComboBox.DataSource = ADManager.GetAllDomains();
            UserNameEditBox.Text = m_systemInfo.runAsUserNameOnly;
			if (m_systemInfo.domainControllerInfo != null)
				DCAddressEditBox.Text = m_systemInfo.domainControllerInfo.domainControllerAddress; 
			m_initialized = true;
		} 
		#endregion

		private void UserPasswordEditBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter submits only from the password box; the other boxes share this handler for
			// Escape.
			if (e.KeyCode == Keys.Escape)
			{
				CancelBtn_Click(sender, e);
			}
			else if (e.KeyCode == Keys.Enter && sender == UserPasswordEditBox)
			{
				OkBtn_Click(sender, e);
			}
		}
	}
}
