// A stand-in for Windows' ADSI (System.DirectoryServices.ActiveDirectory). This machine is in no
// domain, so the current forest and domain can't be found, as on any machine outside a domain;
// the rest is reached by no job of the program.
using System;
using System.Collections;

namespace System.DirectoryServices.ActiveDirectory
{
	public enum DirectoryContextType
	{
		Domain,
		Forest
	}

	public enum ActiveDirectoryRole
	{
	}

	public class ActiveDirectoryOperationException : Exception
	{
		public ActiveDirectoryOperationException(string message)
			: base(message)
		{
		}
	}

	public class DirectoryContext
	{
		/// <summary>
		/// Every constructor throws in this stub, while the library's constructors create a
		/// context.
		/// </summary>
		public DirectoryContext(DirectoryContextType contextType)
		{
			throw Unsupported.Member("DirectoryContext");
		}

		public DirectoryContext(DirectoryContextType contextType, string name)
		{
			throw Unsupported.Member("DirectoryContext");
		}

		public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
		{
			throw Unsupported.Member("DirectoryContext");
		}
	}

	public abstract class Forest
	{
		public static Forest GetCurrentForest()
		{
			throw new ActiveDirectoryOperationException("Current security context is not associated with an Active Directory domain or forest.");
		}

		/// <summary>
		/// GetForest, Domain.GetDomain, DomainController.FindOne and DomainController.FindAll throw
		/// here instead of contacting a domain as the library does.
		/// </summary>
		public static Forest GetForest(DirectoryContext context)
		{
			throw Unsupported.Member("Forest.GetForest");
		}

		public abstract string Name { get; }
		public abstract DomainCollection Domains { get; }
	}

	public abstract class Domain
	{
		public static Domain GetCurrentDomain()
		{
			throw new ActiveDirectoryOperationException("Current security context is not associated with an Active Directory domain or forest.");
		}

		public static Domain GetDomain(DirectoryContext context)
		{
			throw Unsupported.Member("Domain.GetDomain");
		}

		public abstract string Name { get; }
		public abstract IEnumerable DomainControllers { get; }
	}

	public abstract class DomainCollection : IEnumerable
	{
		public abstract int Count { get; }
		public abstract IEnumerator GetEnumerator();
	}

	public abstract class DomainController
	{
		public static DomainController FindOne(DirectoryContext context)
		{
			throw Unsupported.Member("DomainController.FindOne");
		}

		public static IEnumerable FindAll(DirectoryContext context)
		{
			throw Unsupported.Member("DomainController.FindAll");
		}

		public abstract string Name { get; }
		public abstract IEnumerable Roles { get; }
		public abstract IEnumerable Partitions { get; }
	}
}
