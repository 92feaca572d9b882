// Stand-in for Revit (the host): the exceptions Revit's API throws.
namespace Autodesk.Revit.Exceptions
{
	public class ApplicationException : System.ApplicationException
	{
		public ApplicationException(string message) : base(message) { }
	}

	/// <summary>The user cancelled a pick or a placement (Escape).</summary>
	public class OperationCanceledException : ApplicationException
	{
		public OperationCanceledException(string message) : base(message) { }
	}

	public class InvalidOperationException : ApplicationException
	{
		public InvalidOperationException(string message) : base(message) { }
	}

	public class ModificationOutsideTransactionException : InvalidOperationException
	{
		public ModificationOutsideTransactionException(string message) : base(message) { }
	}

	public class ArgumentException : ApplicationException
	{
		public ArgumentException(string message) : base(message) { }
	}

	public class ArgumentNullException : ArgumentException
	{
		public ArgumentNullException(string message) : base(message) { }
	}

	public class InvalidObjectException : InvalidOperationException
	{
		public InvalidObjectException(string message) : base(message) { }
	}
}

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Manual = 1, ReadOnly = 2 }

	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class TransactionAttribute : System.Attribute
	{
		public TransactionAttribute(TransactionMode mode) { Mode = mode; }

		public TransactionMode Mode { get; }
	}
}
