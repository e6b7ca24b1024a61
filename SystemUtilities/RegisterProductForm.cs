/*
 * Register hands the typed text to the RegistrationManager given at construction, which alone
 * decides validity and stores the code. On refusal the dialog stays open for another try. Purchase
 * starts the manager's purchase link as a process. Cancel and a successful registration both close
 * the dialog with a DialogResult.
 */
using System;
using System.Windows.Forms;

namespace SystemUtilities
{
	/// <summary>
	/// The Register Product dialog: a valid code is stored and the user thanked, any other code is
	/// refused and nothing is stored.
	/// </summary>
	public partial class RegisterProductForm : Form
	{
		private RegistrationManager m_registrationManager;
		private ProductRegisterCodes m_productRegCodes;

		public RegisterProductForm(RegistrationManager registrationManager, ProductRegisterCodes productRegCodes)
		{
			InitializeComponent();
			m_registrationManager = registrationManager;
			m_productRegCodes = productRegCodes;
		}

		private void RegisterBtn_Click(object sender, EventArgs e)
		{
			if (!m_registrationManager.RegisterProduct(m_productRegCodes, CodeEditBox.Text))
			{
				MessageBox.Show(this, "The registration code is not valid.", "Registration",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			MessageBox.Show(this, "Thank you for registering the product.", "Registration",
				MessageBoxButtons.OK, MessageBoxIcon.Information);
			// ShowRegisterDialog does not read this result; BaseApplicationForm rechecks the
			// registration after the dialog closes.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void PurchaseBtn_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start(m_registrationManager.purchaseLink);
		}

		private void CancelBtn_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
