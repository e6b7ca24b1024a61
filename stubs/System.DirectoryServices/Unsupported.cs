// A stand-in for Windows' ADSI (System.DirectoryServices): the types that ADManager names but no
// job of the program reaches. Nothing creates them; the members that hand them out throw.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
	internal static class Unsupported
	{
		internal static NotSupportedException Member(string name)
		{
			return new NotSupportedException(name + " is not supported by this stand-in for ADSI.");
		}
	}

	public abstract class PropertyCollection
	{
		public abstract bool Contains(string propertyName);
		public abstract PropertyValueCollection this[string propertyName] { get; }
		public abstract ICollection PropertyNames { get; }
	}

	public abstract class PropertyValueCollection
	{
		public abstract object Value { get; set; }
	}

	public abstract class DirectoryEntries
	{
		public abstract DirectoryEntry Add(string name, string schemaClassName);
	}

	public class DirectoryServicesCOMException : COMException
	{
	}
}
