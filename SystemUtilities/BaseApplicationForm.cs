using System;
using System.Windows.Forms;
using SystemUtilities;

namespace BaseApplication
{
	/// <summary>
	/// Base of the product's main window: holds the product's registration data and applies the
	/// trial restrictions that follow from the registration status.
	/// </summary>
	public class BaseApplicationForm : Form
	{
		/// <summary>
		/// Rows a trial exports before cn and name are written as "Trial".
		/// </summary>
		protected const int TRIAL_ROWS_LIMIT = 10;

		protected string m_productGuid;
		protected string m_purchaseLink;
		protected string m_feedbackLink;
		protected Logger m_logger;
		protected ProductRegisterCodes m_productRegCodes;
		protected RegistrationManager m_registrationManager;

		protected bool m_limitedFunctionality = true;
		/// <summary>
		/// -1 means no limit.
		/// </summary>
		protected int m_rowsFromAD_RegLimit = TRIAL_ROWS_LIMIT;

		/// <summary>
		/// Applies the registration status without a message. Returns false only when the
		/// registration is not valid.
		/// </summary>
		protected bool CheckProductRestriction()
		{
			REGISTRATION_STATUS regStatus = m_registrationManager.CheckRegistrationStatus(this, m_productRegCodes, null);
			if (regStatus == REGISTRATION_STATUS.REGISTERED)
			{
				m_limitedFunctionality = false;
				m_rowsFromAD_RegLimit = -1;
			}
			else
			{
				m_limitedFunctionality = true;
				m_rowsFromAD_RegLimit = TRIAL_ROWS_LIMIT;
			}
			return regStatus != REGISTRATION_STATUS.NOT_VALID;
		}

		/// <summary>
		/// Shows the Register Product dialog and applies the registration at once.
		/// </summary>
		protected void ProcessRegisterToolStripMenuItemClick(object sender, EventArgs e)
		{
			m_registrationManager.ShowRegisterDialog(this, m_productRegCodes);
			CheckProductRestriction();
		}
	}
}
