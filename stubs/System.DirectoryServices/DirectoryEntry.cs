// A stand-in for Windows' ADSI (System.DirectoryServices) over Novell.Directory.Ldap: an entry is
// a path and credentials; every use connects and binds anew.
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
	public enum AuthenticationTypes
	{
		Secure = 1
	}

	public class DirectoryEntry : IDisposable
	{
		private string m_userName;
		private string m_password;

		/// <summary>
		/// path is "LDAP://server[:port]/DN".
		/// </summary>
		public DirectoryEntry(string path)
			: this(path, null, null, AuthenticationTypes.Secure)
		{
		}

		public DirectoryEntry(string path, string username, string password)
		{
			throw Unsupported.Member("DirectoryEntry(path, username, password)");
		}

		public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
		{
			string rest = path.Substring(path.IndexOf("://") + 3);
			int slash = rest.IndexOf('/');
			Server = slash == -1 ? "" : rest.Substring(0, slash);
			DistinguishedName = rest.Substring(slash + 1);
			m_password = password;
			m_userName = username;
			// A plain user name is resolved in the path's domain, as a secure bind does.
			if (!string.IsNullOrEmpty(username) && username.IndexOfAny(new char[] { '@', '\\', '=' }) == -1)
				m_userName = username + "@" + DnsDomainOf(DistinguishedName);
		}

		/// <summary>
		/// "server" or "server:port" of the path.
		/// </summary>
		internal string Server { get; private set; }
		internal string DistinguishedName { get; private set; }

		public bool UsePropertyCache { get; set; }

		/// <summary>
		/// Binds and reads the entry; false on any failure.
		/// </summary>
		public static bool Exists(string path)
		{
			try
			{
				DirectoryEntry entry = new DirectoryEntry(path);
				LdapConnection connection = entry.Connect();
				try
				{
					connection.Read(entry.DistinguishedName, new string[] { "objectClass" });
				}
				finally
				{
					Disconnect(connection);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Connects to the path's server and binds with the entry's credentials, anonymously when
		/// it has none.
		/// </summary>
		internal LdapConnection Connect()
		{
			if (Server.Length == 0)
				throw new LdapException("The path names no server.", LdapException.CONNECT_ERROR, null);
			string host = Server;
			int port = LdapConnection.DEFAULT_PORT;
			int colon = Server.LastIndexOf(':');
			if (colon != -1)
			{
				host = Server.Substring(0, colon);
				port = int.Parse(Server.Substring(colon + 1));
			}
			LdapConnection connection = new LdapConnection();
			connection.Connect(host, port);
			try
			{
				if (!string.IsNullOrEmpty(m_userName))
					connection.Bind(LdapConnection.Ldap_V3, m_userName, m_password);
			}
			catch (Exception)
			{
				Disconnect(connection);
				throw;
			}
			return connection;
		}

		/// <summary>
		/// Ends a connection from Connect. Novell's Disconnect aborts the connection's reader thread,
		/// and Mono 6.8 may end the whole process when that thread waits in a socket read (assertion
		/// "is_ok (error)" creating ThreadAbortException). So the socket is shut first: the reader
		/// then shuts the connection down itself and ends, and Disconnect has nothing left to abort.
		/// </summary>
		internal static void Disconnect(LdapConnection connection)
		{
			BindingFlags instance = BindingFlags.Instance | BindingFlags.NonPublic;
			object conn = typeof(LdapConnection).GetField("conn", instance).GetValue(connection);
			Thread reader = (Thread)conn.GetType().GetField("reader", instance).GetValue(conn);
			TcpClient socket = (TcpClient)conn.GetType().GetField("socket", instance).GetValue(conn);
			if (reader != null && socket != null)
			{
				socket.Client.Shutdown(SocketShutdown.Both);
				reader.Join();
			}
			connection.Disconnect();
		}

		private static string DnsDomainOf(string distinguishedName)
		{
			string domain = "";
			foreach (string part in distinguishedName.Split(','))
			{
				string component = part.Trim();
				if (component.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
					domain += (domain.Length == 0 ? "" : ".") + component.Substring(3);
			}
			return domain;
		}

		public void Close()
		{
		}

		public void Dispose()
		{
		}

		public PropertyCollection Properties { get { throw Unsupported.Member("DirectoryEntry.Properties"); } }
		public DirectoryEntries Children { get { throw Unsupported.Member("DirectoryEntry.Children"); } }
		public DirectoryEntry Parent { get { throw Unsupported.Member("DirectoryEntry.Parent"); } }
		public string SchemaClassName { get { throw Unsupported.Member("DirectoryEntry.SchemaClassName"); } }
		public string Name { get { throw Unsupported.Member("DirectoryEntry.Name"); } }
		public Guid Guid { get { throw Unsupported.Member("DirectoryEntry.Guid"); } }
		public object NativeObject { get { throw Unsupported.Member("DirectoryEntry.NativeObject"); } }

		public void CommitChanges()
		{
			throw Unsupported.Member("DirectoryEntry.CommitChanges");
		}

		public object Invoke(string methodName, params object[] args)
		{
			throw Unsupported.Member("DirectoryEntry.Invoke");
		}

		public void Rename(string newName)
		{
			throw Unsupported.Member("DirectoryEntry.Rename");
		}
	}
}
