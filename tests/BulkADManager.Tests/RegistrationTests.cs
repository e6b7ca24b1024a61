/*
 * Checks trial and registration outcomes through a form subclass that wires the product GUID, the
 * export tool's code list and a RegistrationManager as the real form does, and exposes its
 * protected state. The constructor and Dispose both delete the test's key under the current user,
 * so each test starts with nothing stored and leaves nothing behind; xUnit builds a new instance
 * for each test, which keeps that order.
 */
using System;
using BaseApplication;
using BulkADManager;
using Microsoft.Win32;
using SystemUtilities;
using Xunit;

namespace BulkADManager.Tests
{
	/// <summary>
	/// The registration and trial rules, joined as ADToolForm joins them, under a product GUID of
	/// the tests' own; each test deletes the key it stores. No real code is ever registered.
	/// </summary>
	public class RegistrationTests : IDisposable
	{
		private const string TestProductGuid = "{0D6C3F7E-2B1A-4C55-9E8D-7A1B2C3D4E5F}";
		private const string RegistryKeyPath = @"Software\Raldero\" + TestProductGuid;

		/// <summary>
		/// Holds the registration parts as ADToolForm's constructor sets them.
		/// </summary>
		private class RegisteredForm : BaseApplicationForm
		{
			public RegisteredForm()
			{
				m_productGuid = TestProductGuid;
				m_productRegCodes = new ADExportToolRegCodes();
				m_registrationManager = new RegistrationManager(m_productGuid, "http://localhost/purchase");
			}

			/// <summary>
			/// The tests expect true in trial and false once an unlisted code is stored.
			/// </summary>
			public bool ExportMayGoOn() { return CheckProductRestriction(); }
			public bool LimitedFunctionality { get { return m_limitedFunctionality; } }
			public int RowsLimit { get { return m_rowsFromAD_RegLimit; } }
			public RegistrationManager Manager { get { return m_registrationManager; } }
			public ProductRegisterCodes Codes { get { return m_productRegCodes; } }
		}

		private RegisteredForm m_form = new RegisteredForm();

		public RegistrationTests()
		{
			// The false argument makes the delete pass silently when the key is absent.
			Registry.CurrentUser.DeleteSubKeyTree(RegistryKeyPath, false);
		}

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(RegistryKeyPath, false);
			m_form.Dispose();
		}

		[Fact]
		public void NothingStoredIsTrialWithTenRowLimit()
		{
			Assert.Equal(REGISTRATION_STATUS.TRIAL, m_form.Manager.CheckRegistrationStatus(null, m_form.Codes, null));
			Assert.True(m_form.ExportMayGoOn());
			Assert.True(m_form.LimitedFunctionality);
			// Trial lets the export go on but caps it at ten rows.
			Assert.Equal(10, m_form.RowsLimit);
		}

		[Fact]
		public void StoredCodeNotInListIsNotValidAndStopsExport()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
			{
				// The value has the form of a GUID but is not among the codes the product accepts.
				key.SetValue("RegistrationCode", "00000000-1111-2222-3333-444444444444");
			}
			Assert.Equal(REGISTRATION_STATUS.NOT_VALID, m_form.Manager.CheckRegistrationStatus(null, m_form.Codes, null));
			Assert.False(m_form.ExportMayGoOn());
		}

		[Fact]
		public void RefusedRegistrationStoresNothing()
		{
			// Padding the code with spaces still ends in refusal; the key must not be created, so
			// the status stays TRIAL.
			Assert.False(m_form.Manager.RegisterProduct(m_form.Codes, " 00000000-1111-2222-3333-444444444444 "));
			Assert.Null(Registry.CurrentUser.OpenSubKey(RegistryKeyPath));
			Assert.Equal(REGISTRATION_STATUS.TRIAL, m_form.Manager.CheckRegistrationStatus(null, m_form.Codes, null));
		}
	}
}
