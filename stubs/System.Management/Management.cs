// A stand-in for Windows' WMI (System.Management), which Mono lacks: only the members that
// SystemUtilities.SystemInfo calls. It answers Win32_ComputerSystem and Win32_OperatingSystem with
// values computed on this machine; any other class gives an empty collection.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementScope
	{
		public ManagementScope(string path)
		{
		}
	}

	public class SelectQuery
	{
		public SelectQuery(string queryString)
		{
			// "select * from Win32_ComputerSystem" names its class after "from".
			Match match = Regex.Match(queryString, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase);
			ClassName = match.Success ? match.Groups[1].Value : "";
		}

		public string ClassName { get; private set; }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		private SelectQuery m_query;

		public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
		{
			m_query = query;
		}

		public ManagementObjectSearcher(string queryString)
			: this(new ManagementScope(@"root\cimv2"), new SelectQuery(queryString))
		{
		}

		public ManagementObjectCollection Get()
		{
			ArrayList objects = new ArrayList();
			if (string.Equals(m_query.ClassName, "Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
			{
				Hashtable properties = new Hashtable();
				properties["Name"] = Environment.MachineName;
				properties["Domain"] = GetDnsDomain();
				properties["UserName"] = Environment.UserDomainName + "\\" + Environment.UserName;
				// This machine joins no domain.
				properties["PartOfDomain"] = false;
				objects.Add(new ManagementObject(properties));
			}
			else if (string.Equals(m_query.ClassName, "Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
			{
				Hashtable properties = new Hashtable();
				properties["Caption"] = ReadOsReleaseValue("PRETTY_NAME");
				properties["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
				objects.Add(new ManagementObject(properties));
			}
			return new ManagementObjectCollection(objects);
		}

		/// <summary>
		/// The part of this machine's fully qualified DNS name after the host name, else WORKGROUP.
		/// </summary>
		private static string GetDnsDomain()
		{
			string hostName;
			try
			{
				hostName = Dns.GetHostEntry(Dns.GetHostName()).HostName;
			}
			catch (SocketException)
			{
				hostName = Dns.GetHostName();
			}
			int dot = hostName.IndexOf('.');
			return dot > 0 ? hostName.Substring(dot + 1) : "WORKGROUP";
		}

		/// <summary>
		/// Nothing to release: the stand-in holds no WMI connection.
		/// </summary>
		public void Dispose()
		{
		}

		private static string ReadOsReleaseValue(string key)
		{
			if (!File.Exists("/etc/os-release"))
				return null;
			foreach (string line in File.ReadAllLines("/etc/os-release"))
			{
				if (line.StartsWith(key + "="))
					return line.Substring(key.Length + 1).Trim('"');
			}
			return null;
		}
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		private ArrayList m_objects;

		internal ManagementObjectCollection(ArrayList objects)
		{
			m_objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return m_objects.GetEnumerator();
		}

		/// <summary>
		/// Nothing to release: the stand-in holds no WMI enumerator.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class ManagementObject
	{
		private Hashtable m_properties;

		internal ManagementObject(Hashtable properties)
		{
			m_properties = properties;
		}

		/// <summary>
		/// A property that is not computed here reads as null.
		/// </summary>
		public object GetPropertyValue(string propertyName)
		{
			return m_properties[propertyName];
		}

		public object this[string propertyName]
		{
			get { return GetPropertyValue(propertyName); }
		}
	}
}
