/*
 * Loads a delimited text export of directory objects into a column table. The first line names the
 * columns and sets the delimiter, and each later line adds one value to every column's list. Lines
 * containing a quote go through the quote-aware splitter, and other lines are split directly.
 * m_table is replaced only when the whole file parses and holds at least one adspath value.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using SystemUtilities;
using System.Text;

namespace BulkADManager
{
	public class ADImportManager
	{
		/// <summary>
		/// Maps each header name to an ArrayList of its values; index n in every list is data row
		/// n, since each accepted row adds one value per column.
		/// </summary>
		public Hashtable m_table = new Hashtable();

		#region Create import logger
		static Logger m_logger = new Logger("ActiveDirectoryImport");
		#endregion

		private HighPerformanceTimer m_timer = new HighPerformanceTimer();

		public ADImportManager()
		{

		}

		#region Import ADObjects
		public bool ImportADObjects(string filePath)
		{
			int i = 0;
			string lineToParse = "";
			StreamReader sr = null;
			Hashtable tableToReturn = new Hashtable();
			try
			{
                Encoding enc = Encoding.GetEncoding("windows-1251"); 
				sr = new StreamReader(filePath, enc);
				if (sr == null)
				{
					throw new Exception("Could not open the file \"" + filePath + "\" for parsing.");
				}
				// An empty file gives null here, which throws inside FillADObjectPropertyNames and
				// lands in the catch, returning false.
				lineToParse = sr.ReadLine();
				char delimiter = ';';
				ArrayList propertiesNamesArray = new ArrayList();
				if (!FillADObjectPropertyNames(lineToParse, ref propertiesNamesArray, ref delimiter))
				{
					throw new Exception("Could not parse the AD object properties names.");
				}
				foreach (string propName in propertiesNamesArray)
				{
					tableToReturn[propName] = new ArrayList();
				}
				string[] lineArrayToParse = null;
                char[] del = { delimiter };
				while ((lineToParse = sr.ReadLine()) != null)
				{
                    if (!lineToParse.Contains("\""))
                    {
                        lineArrayToParse = lineToParse.Split(del);
                    }
                    else
                    {
                        lineArrayToParse = SplitCSVString(lineToParse, delimiter);
                    }
					if (lineArrayToParse == null)
					{
						m_logger.WriteToLog(LogLevel.WARNING, "Import error. Some errors occur while splitting the line \"" + lineToParse + "\"");
						continue;
					}
					// Short rows are padded with empty strings and fields past the last header
					// name are dropped, so with three columns the row a;b stores a, b and "".
					for (i = 0; i < propertiesNamesArray.Count; i++)
					{
						if (i < lineArrayToParse.Length)
						{
							((ArrayList)tableToReturn[propertiesNamesArray[i]]).Add(lineArrayToParse[i]);
						}
						else
						{
							((ArrayList)tableToReturn[propertiesNamesArray[i]]).Add("");
						}
					}
				}
				// The key lookup is case-sensitive, so the header needs a column named exactly
				// adspath; without it this is null and reading Count throws into the catch.
				ArrayList adPathArray = (ArrayList)tableToReturn["adspath"];
				if (adPathArray.Count == 0)
				{
					throw new Exception("The adspath array is empty.");
				}
                AdsPathParser.RetrieveAdsPathPart(adPathArray[0].ToString(), AdsPathParser.ADS_FORMAT_ENUM.ADS_FORMAT_X500);
				int iObjectsCount = adPathArray.Count;
				for (i = 0; i < iObjectsCount; i++)
				{
					if (tableToReturn["objectguid"] != null)
					{
                        string s = ((ArrayList)tableToReturn["objectguid"])[i].ToString();
					}
				}
			}
			catch (Exception exc)
			{
				m_logger.WriteToLog(LogLevel.ERROR, "Some error occurs during import operation!!! ", exc);
				return false;
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}
			// Reached only on success, so a failed import leaves the previous table in place.
			m_table = tableToReturn;
			return true;
		}
		#endregion

		#region Private functions
		private string[] SplitCSVString(string csvString, char delimiter)
		{
			// Doubled quotes become a placeholder first so they don't toggle the in-quotes state.
			csvString = csvString.Replace("\"\"", "RALDERO_QUOTER");
			bool isInQuotes = false;
			for (int i = 0; i < csvString.Length; i++)
			{
				if (csvString[i] == delimiter)
				{
					if (isInQuotes)
					{
						// A delimiter inside quotes becomes a placeholder so Split keeps the field
						// whole; the quote marks stay in the field, so a;"b;c";d gives a, "b;c"
						// and d.
						csvString = csvString.Remove(i, 1);
						csvString = csvString.Insert(i, "RALDERO_DELIMITER");
					}
				}
				if (csvString[i] == '\"')
				{
					isInQuotes = !isInQuotes;
				}
			}
			char[] del = { delimiter };
			string[] array = csvString.Split(del);
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].Contains("RALDERO_DELIMITER"))
				{
					array[i] = array[i].Replace("RALDERO_DELIMITER", delimiter.ToString());
				}
				if (array[i] == "RALDERO_QUOTER")
				{
					// An empty quoted field keeps its quotes, as every quoted field does.
					array[i] = "\"\"";
				}
				if (array[i].Contains("RALDERO"))
				{
					array[i] = array[i].Replace("RALDERO_QUOTER", "\"");
				}
			}

			return array;
		}


		/// <summary>
		/// The first character that is neither letter nor digit becomes the delimiter, e.g. ',' for
		/// adspath,cn; with none, '\n' is used, which a read line never contains, so the header
		/// becomes one name.
		/// </summary>
		private bool FillADObjectPropertyNames(string lineToParse, ref ArrayList keysArray, ref char delimiter)
		{
			bool find = false;
			foreach (char c in lineToParse)
			{
				if (!char.IsDigit(c) && !char.IsLetter(c))
				{
					delimiter = c;
					find = true;
					break;
				}
			}
			if (!find)
			{
				delimiter = '\n';
			}
            char[] del = { delimiter };
			string[] array = lineToParse.Split(del);
			foreach (string s in array)
			{
				keysArray.Add(s);
			}
			return (keysArray.Count != 0);

		} 
		#endregion
	}
}
