// A stand-in for Windows' ADSI (System.DirectoryServices): searches over Novell.Directory.Ldap,
// with values typed by the attribute syntaxes of the server's schema.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Asn1;

namespace System.DirectoryServices
{
	public enum SearchScope
	{
		Subtree = 2
	}

	public class DirectorySearcher
	{
		private const string PAGED_RESULTS_OID = "1.2.840.113556.1.4.319";

		/// <summary>
		/// Attribute name to syntax OID, read once a server from its schema.
		/// </summary>
		private static Dictionary<string, Dictionary<string, string>> m_syntaxesByServer =
			new Dictionary<string, Dictionary<string, string>>();

		private DirectoryEntry m_searchRoot;

		public DirectorySearcher(DirectoryEntry searchRoot)
		{
			m_searchRoot = searchRoot;
			Filter = "(objectClass=*)";
			SearchScope = SearchScope.Subtree;
		}

		public string Filter { get; set; }
		public SearchScope SearchScope { get; set; }
		/// <summary>
		/// 0 is no limit.
		/// </summary>
		public int SizeLimit { get; set; }
		/// <summary>
		/// Above 0, the results come in pages of this size through the paged-results control.
		/// </summary>
		public int PageSize { get; set; }

		/// <summary>
		/// This throws in the stub, where the library returns the list of attributes to load.
		/// Searches here always request every attribute, since Search passes null for the attribute
		/// list.
		/// </summary>
		public StringCollection PropertiesToLoad { get { throw Unsupported.Member("DirectorySearcher.PropertiesToLoad"); } }
		/// <summary>
		/// This setter throws in the stub; in the library it limits the results to attribute names.
		/// </summary>
		public bool PropertyNamesOnly { set { throw Unsupported.Member("DirectorySearcher.PropertyNamesOnly"); } }

		/// <summary>
		/// The first object found, or null.
		/// </summary>
		public SearchResult FindOne()
		{
			List<SearchResult> results = Search(1);
			return results.Count == 0 ? null : results[0];
		}

		public SearchResultCollection FindAll()
		{
			return new SearchResultCollection(Search(SizeLimit));
		}

		private List<SearchResult> Search(int sizeLimit)
		{
			List<SearchResult> results = new List<SearchResult>();
			LdapConnection connection = m_searchRoot.Connect();
			try
			{
				Dictionary<string, string> syntaxes = GetSyntaxes(connection);
				LdapSearchConstraints constraints = new LdapSearchConstraints();
				constraints.MaxResults = sizeLimit;
				sbyte[] cookie = new sbyte[0];
				do
				{
					if (PageSize > 0)
						constraints.setControls(PagedResultsControl(cookie));
					LdapSearchResults found = connection.Search(m_searchRoot.DistinguishedName, (int)SearchScope,
						Filter, null, false, constraints);
					try
					{
						while (found.hasMore())
						{
							try
							{
								LdapEntry entry = found.next();
								results.Add(new SearchResult(m_searchRoot.Server, entry, syntaxes));
							}
							catch (LdapReferralException)
							{
								// A reference to another naming context is not followed.
							}
						}
					}
					catch (LdapException e)
					{
						if (e.ResultCode != LdapException.SIZE_LIMIT_EXCEEDED)
							throw;
						break;
					}
					cookie = PageSize > 0 ? ResponseCookie(found) : null;
				} while (cookie != null && cookie.Length > 0);
			}
			finally
			{
				DirectoryEntry.Disconnect(connection);
			}
			return results;
		}

		private LdapControl PagedResultsControl(sbyte[] cookie)
		{
			Asn1Sequence value = new Asn1Sequence(2);
			value.add(new Asn1Integer(PageSize));
			value.add(new Asn1OctetString(cookie));
			return new LdapControl(PAGED_RESULTS_OID, false, value.getEncoding(new LBEREncoder()));
		}

		private static sbyte[] ResponseCookie(LdapSearchResults found)
		{
			if (found.ResponseControls == null)
				return null;
			foreach (LdapControl control in found.ResponseControls)
			{
				if (control.ID == PAGED_RESULTS_OID)
				{
					Asn1Sequence value = (Asn1Sequence)new LBERDecoder().decode(control.getValue());
					return ((Asn1OctetString)value.get_Renamed(1)).byteValue();
				}
			}
			return null;
		}

		private Dictionary<string, string> GetSyntaxes(LdapConnection connection)
		{
			lock (m_syntaxesByServer)
			{
				Dictionary<string, string> syntaxes;
				if (!m_syntaxesByServer.TryGetValue(m_searchRoot.Server, out syntaxes))
				{
					syntaxes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					LdapSchema schema = connection.FetchSchema(connection.GetSchemaDN());
					IEnumerator attributeSchemas = schema.AttributeSchemas;
					while (attributeSchemas.MoveNext())
					{
						LdapAttributeSchema attributeSchema = (LdapAttributeSchema)attributeSchemas.Current;
						foreach (string name in attributeSchema.Names)
							syntaxes[name] = attributeSchema.SyntaxString;
					}
					m_syntaxesByServer[m_searchRoot.Server] = syntaxes;
				}
				return syntaxes;
			}
		}
	}

	public class SearchResultCollection : IEnumerable, IDisposable
	{
		private List<SearchResult> m_results;

		internal SearchResultCollection(List<SearchResult> results)
		{
			m_results = results;
		}

		public IEnumerator GetEnumerator()
		{
			return m_results.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	public class SearchResult
	{
		internal SearchResult(string server, LdapEntry entry, Dictionary<string, string> syntaxes)
		{
			Properties = new ResultPropertyCollection();
			Properties.Add("adspath", "LDAP://" + server + "/" + entry.DN);
			foreach (LdapAttribute attribute in entry.getAttributeSet())
			{
				string syntax;
				syntaxes.TryGetValue(attribute.Name, out syntax);
				sbyte[][] byteValues = attribute.ByteValueArray;
				string[] stringValues = attribute.StringValueArray;
				for (int i = 0; i < byteValues.Length; i++)
					Properties.Add(attribute.Name.ToLowerInvariant(), TypedValue(syntax, byteValues[i], stringValues[i]));
			}
		}

		public ResultPropertyCollection Properties { get; private set; }

		/// <summary>
		/// This throws in the stub, while the library returns a DirectoryEntry for the found
		/// object.
		/// </summary>
		public DirectoryEntry GetDirectoryEntry()
		{
			throw Unsupported.Member("SearchResult.GetDirectoryEntry");
		}

		/// <summary>
		/// octet string as byte[], integer as int, large integer as long, boolean as bool,
		/// generalized time as DateTime (UTC), the rest as string.
		/// </summary>
		private static object TypedValue(string syntax, sbyte[] bytes, string text)
		{
			switch (syntax)
			{
				case "1.3.6.1.4.1.1466.115.121.1.40":
					byte[] value = new byte[bytes.Length];
					Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
					return value;
				case "1.3.6.1.4.1.1466.115.121.1.27":
					return int.Parse(text, CultureInfo.InvariantCulture);
				case "1.2.840.113556.1.4.906":
					return long.Parse(text, CultureInfo.InvariantCulture);
				case "1.3.6.1.4.1.1466.115.121.1.7":
					return text == "TRUE";
				case "1.3.6.1.4.1.1466.115.121.1.24":
					return DateTime.ParseExact(text.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
						DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
				default:
					return text;
			}
		}
	}

	/// <summary>
	/// Values by lower-case attribute name, looked up case-insensitively; a name the object lacks
	/// gives an empty collection.
	/// </summary>
	public class ResultPropertyCollection
	{
		private Dictionary<string, ResultPropertyValueCollection> m_values =
			new Dictionary<string, ResultPropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

		internal void Add(string name, object value)
		{
			if (!m_values.ContainsKey(name))
				m_values[name] = new ResultPropertyValueCollection();
			m_values[name].Add(value);
		}

		public ResultPropertyValueCollection this[string name]
		{
			get
			{
				ResultPropertyValueCollection values;
				return m_values.TryGetValue(name, out values) ? values : new ResultPropertyValueCollection();
			}
		}

		public ICollection PropertyNames
		{
			get { return m_values.Keys; }
		}
	}

	public class ResultPropertyValueCollection
	{
		private List<object> m_values = new List<object>();

		internal void Add(object value)
		{
			m_values.Add(value);
		}

		public int Count { get { return m_values.Count; } }

		public object this[int index] { get { return m_values[index]; } }
	}
}
