/*
 * Runs user, contact, computer and group exports end to end against a live directory at the
 * loopback address, then reads each saved file back and checks its header, rows, quoting and
 * encoding. Export is the shared path: it builds an ADManager, fetches every object of one type
 * with two empty strings, caps the collection at the trial limit, saves to a temporary file and
 * returns its lines. Column then picks one field by header name from tab-separated lines, so it
 * suits only tab exports. The last tests feed a semicolon export into ADImportManager and check a
 * refused login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BulkADManager;
using Microsoft.VisualBasic.FileIO;
using Xunit;

namespace BulkADManager.Tests
{
	/// <summary>
	/// Exports through ADManager as ADToolForm joins it, against the domain controller that
	/// stubs/start-ad.sh starts.
	/// </summary>
	public class ADExportTests
	{
		private const string DCAddress = "127.0.0.1";
		private const string DomainName = "corp.example";
		private const string UserName = "Administrator";
		private const string Password = "Passw0rd.Corp1";
		/// <summary>
		/// Rows from this index onward are expected to carry Trial in cn and name, yet the export
		/// still writes them.
		/// </summary>
		private const int TrialRowsLimit = 10;

		/// <summary>
		/// Records each index handed to onADItemSaved and always answers true, so the save never
		/// stops early.
		/// </summary>
		private class RecordingHandler : IEventsHandler
		{
			public List<int> savedIndexes = new List<int>();

			public bool onADItemSaved(int index)
			{
				savedIndexes.Add(index);
				return true;
			}
		}

		/// <summary>
		/// When encoding is null the file is read back as windows-1251; the finally block runs even
		/// if the save assertion fails, so the search result is released and no temporary file
		/// survives.
		/// </summary>
		private static string[] Export(ADObjectsType objectType, string separator, Encoding encoding, IEventsHandler handler)
		{
			ADManager manager = new ADManager(DCAddress, DomainName, UserName, Password);
			ADObjectCollection adResults = manager.GetADObjects(objectType, "", "");
			adResults.licenseLimit = TrialRowsLimit;
			string filePath = Path.GetTempFileName();
			try
			{
				Assert.True(manager.SaveADObjects(adResults, filePath, separator, encoding, handler));
				return File.ReadAllLines(filePath, encoding ?? Encoding.GetEncoding("windows-1251"));
			}
			finally
			{
				adResults.searchResult.Dispose();
				File.Delete(filePath);
			}
		}

		/// <summary>
		/// An unknown header name gives index -1, and a line with too few fields is too short, so
		/// either case throws instead of returning a wrong column.
		/// </summary>
		private static List<string> Column(string[] lines, string name)
		{
			int column = Array.IndexOf(lines[0].Split('\t'), name);
			return lines.Skip(1).Select(line => line.Split('\t')[column]).ToList();
		}

		[Fact]
		public void UsersExportInTabFormatWithTrialRows()
		{
			RecordingHandler handler = new RecordingHandler();
			string[] lines = Export(ADObjectsType.AD_USERS, "\t", Encoding.Unicode, handler);

			// StartsWith lets the header hold further columns after lockoutTime.
			Assert.StartsWith("name\tsn\tgivenname\tcn\tdescription\tdistinguishedname\tsamaccountname\tmemberof\t" +
				"accountexpires\tobjectcategory\tiscriticalsystemobject\tcodepage\twhencreated\tobjectclass\t" +
				"badpwdcount\tprimarygroupid\tobjectguid\tuserAccountControl\tmsds-user-account-control-computed\tlockoutTime\t",
				lines[0]);
			int rows = lines.Length - 1;
			Assert.True(rows > TrialRowsLimit);
			// Comparing with Range(0, rows) requires exactly one callback per written row,
			// starting at zero, in order, with no gaps or repeats.
			Assert.Equal(Enumerable.Range(0, rows), handler.savedIndexes);
			Assert.Contains("user07", Column(lines, "samaccountname"));
			// Guid.Parse throws on any value that is not a GUID, which fails the test.
			foreach (string guid in Column(lines, "objectguid"))
				Guid.Parse(guid);
			List<string> cn = Column(lines, "cn");
			List<string> name = Column(lines, "name");
			for (int row = 0; row < rows; row++)
			{
				// With a limit of 10, rows 0 to 9 must keep their real values and row 10 onward
				// must read Trial; comparing two bools checks both directions at once.
				Assert.Equal(row >= TrialRowsLimit, cn[row] == "Trial");
				Assert.Equal(row >= TrialRowsLimit, name[row] == "Trial");
			}
		}

		[Fact]
		public void EachObjectTypeExportsItsClassOnly()
		{
			string users = "CN=user01,CN=Users,DC=corp,DC=example";
			string contact = "CN=John Contact,DC=corp,DC=example";
			string computer = "CN=WS01,CN=Computers,DC=corp,DC=example";
			string group = "CN=Sales,CN=Users,DC=corp,DC=example";
			// Each type's export must contain its own distinguished name and none of the other
			// three.
			var expected = new[]
			{
				new { type = ADObjectsType.AD_USERS, has = users },
				new { type = ADObjectsType.AD_CONTACTS, has = contact },
				new { type = ADObjectsType.AD_COMPUTERS, has = computer },
				new { type = ADObjectsType.AD_GROUPS, has = group },
			};
			foreach (var export in expected)
			{
				List<string> names = Column(Export(export.type, "\t", Encoding.Unicode, null), "distinguishedname");
				foreach (string dn in new[] { users, contact, computer, group })
					Assert.Equal(dn == export.has, names.Contains(dn));
			}
		}

		[Fact]
		public void CommaFormatQuotesValuesHoldingTheSeparator()
		{
			string[] lines = Export(ADObjectsType.AD_USERS, ",", Encoding.GetEncoding("windows-1251"), null);
			// A value holding a comma must be wrapped in quotes between its separators.
			Assert.Contains(lines, line => line.Contains(",\"CN=user01,CN=Users,DC=corp,DC=example\","));

			// A trial export quotes cn and name before its limit too.
			string[] contacts = Export(ADObjectsType.AD_CONTACTS, ",", Encoding.GetEncoding("windows-1251"), null);
			// Exactly one contact line may match, and its quoted display name must lead the row.
			string roe = Assert.Single(contacts, line => line.Contains("Richard"));
			Assert.StartsWith("\"Roe, Richard\",", roe);
			// TextFieldParser honours the quotes, so every row must split into as many fields as
			// the header; an unquoted comma would add a field.
			using (TextFieldParser parser = new TextFieldParser(new StringReader(string.Join("\n", contacts))))
			{
				parser.SetDelimiters(",");
				int columns = parser.ReadFields().Length;
				while (!parser.EndOfData)
					Assert.Equal(columns, parser.ReadFields().Length);
			}
		}

		[Fact]
		public void DefaultEncodingExportImportsTwiceAndReleasesTheFile()
		{
			// A null encoding saves in windows-1251, which the import reads.
			string[] lines = Export(ADObjectsType.AD_USERS, ";", null, null);
			string filePath = Path.GetTempFileName();
			try
			{
				File.WriteAllLines(filePath, lines, Encoding.GetEncoding("windows-1251"));
				ADImportManager importer = new ADImportManager();
				// Both runs on the same importer must give the same counts, so a second import
				// replaces the table rather than adding to it.
				for (int import = 0; import < 2; import++)
				{
					Assert.True(importer.ImportADObjects(filePath));
					// m_table maps each column name to an ArrayList of its values; adspath needs
					// one entry per data row.
					Assert.Equal(lines.Length - 1, ((ArrayList)importer.m_table["adspath"]).Count);
					Assert.Contains("user07", ((ArrayList)importer.m_table["samaccountname"]).Cast<string>());
					// The import has closed the file.
					new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
				}
			}
			finally
			{
				File.Delete(filePath);
			}
		}

		[Fact]
		public void WrongPasswordLeavesManagerInvalid()
		{
			// The constructor must return normally on a refused login and report the failure only
			// through IsValid.
			Assert.False(new ADManager(DCAddress, DomainName, UserName, "wrong-password").IsValid());
		}
	}
}
