using System;
using System.Windows.Forms;

namespace BulkADManager
{
	/// <summary>
	/// Shows the program's product name, version and company.
	/// </summary>
	public partial class AboutBox : Form
	{
		public AboutBox()
		{
			InitializeComponent();
			this.Text = "About " + Application.ProductName;
			ProductNameLbl.Text = Application.ProductName;
			VersionLbl.Text = "Version " + Application.ProductVersion;
			CompanyLbl.Text = Application.CompanyName;
		}

		private void OkBtn_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
