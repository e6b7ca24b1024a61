using System.Windows.Forms;
using Microsoft.Win32;

namespace SystemUtilities
{
	public enum REGISTRATION_STATUS
	{
		REGISTERED,
		TRIAL,
		NOT_VALID
	}

	/// <summary>
	/// Keeps the product's registration code under HKEY_CURRENT_USER, one key per product and user,
	/// and checks it against the product's list of codes.
	/// </summary>
	public class RegistrationManager
	{
		private const string REGISTRATION_VALUE_NAME = "RegistrationCode";

		private string m_productGuid;
		private string m_purchaseLink;

		public RegistrationManager(string productGuid, string purchaseLink)
		{
			m_productGuid = productGuid;
			m_purchaseLink = purchaseLink;
		}

		public string purchaseLink { get { return m_purchaseLink; } }

		private string RegistryKeyPath
		{
			get { return @"Software\Raldero\" + m_productGuid; }
		}

		/// <summary>
		/// No stored code gives TRIAL, a stored code in the list REGISTERED and any other stored
		/// code NOT_VALID. The trial and not-valid messages are shown only when a trial message is
		/// given; a null message checks silently.
		/// </summary>
		public REGISTRATION_STATUS CheckRegistrationStatus(IWin32Window owner, ProductRegisterCodes codes,
			string trialMessage)
		{
			string storedCode = null;
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
			{
				if (key != null)
					storedCode = key.GetValue(REGISTRATION_VALUE_NAME) as string;
			}

			if (storedCode == null)
			{
				if (trialMessage != null)
					MessageBox.Show(owner, trialMessage, "Trial version", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return REGISTRATION_STATUS.TRIAL;
			}

			if (codes.IsGuidExists(storedCode))
				return REGISTRATION_STATUS.REGISTERED;

			if (trialMessage != null)
				MessageBox.Show(owner, "The registration of the product is not valid.", "Registration",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			return REGISTRATION_STATUS.NOT_VALID;
		}

		/// <summary>
		/// Stores the code, taken as typed and trimmed, only when it is in the product's list.
		/// </summary>
		public bool RegisterProduct(ProductRegisterCodes codes, string code)
		{
			code = code.Trim();
			if (!codes.IsGuidExists(code))
				return false;

			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
			{
				key.SetValue(REGISTRATION_VALUE_NAME, code);
			}
			return true;
		}

		/// <summary>
		/// Shows the Register Product dialog.
		/// </summary>
		public void ShowRegisterDialog(IWin32Window owner, ProductRegisterCodes codes)
		{
			using (RegisterProductForm registerForm = new RegisterProductForm(this, codes))
			{
				registerForm.ShowDialog(owner);
			}
		}
	}
}
