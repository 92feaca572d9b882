// Stand-in for Revit (the host): transactions and transaction groups with a working undo.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
	public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

	public partial class Transaction : IDisposable
	{
		private readonly Document document;
		private string name;
		private TransactionStatus status = TransactionStatus.Uninitialized;
		private FailureHandlingOptions failureHandlingOptions = new FailureHandlingOptions();
		internal readonly List<Action> undo = new List<Action>();
		internal readonly List<ElementId> added = new List<ElementId>(), modified = new List<ElementId>(), deleted = new List<ElementId>();

		public Transaction(Document document, string name) { this.document = document; this.name = name; }

		public Transaction(Document document) : this(document, "") { }

		/// <summary>
		/// Always true here, even after Dispose, while a disposed Revit transaction reports false.
		/// </summary>
		public bool IsValidObject => true;

		public string GetName() => name;

		public TransactionStatus GetStatus() => status;

		public bool HasStarted() => status != TransactionStatus.Uninitialized;

		public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

		public TransactionStatus Start(string name)
		{
			this.name = name;
			return Start();
		}

		public TransactionStatus Start()
		{
			if (status == TransactionStatus.Started)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
			if (document.openTransaction != null)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already open in the document.");
			if (string.IsNullOrEmpty(name))
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has no name.");
			// A transaction that has ended may be started again.
			undo.Clear();
			added.Clear();
			modified.Clear();
			deleted.Clear();
			document.openTransaction = this;
			return status = TransactionStatus.Started;
		}

		public TransactionStatus Commit()
		{
			if (status != TransactionStatus.Started)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started yet.");
			// Only ProceedWithRollBack rolls back, and ProceedWithCommit and WaitForUserInput both
			// commit at once. In Revit, ProceedWithCommit runs failure processing again and
			// WaitForUserInput leaves the transaction pending.
			if (ProcessFailures() == FailureProcessingResult.ProceedWithRollBack)
				return RollBack();
			document.openTransaction = null;
			// Every failure still posted, errors included, is dropped and the commit goes ahead.
			// Revit's own failure processing would still resolve or report what remains.
			document.postedFailures.Clear();
			if (document.openGroups.Count > 0)
				document.openGroups.Peek().undo.AddRange(undo);
			status = TransactionStatus.Committed;
			if (added.Count + modified.Count + deleted.Count > 0)
				document.Application?.RaiseDocumentChanged(new DocumentChangedEventArgs(document, name, added, modified, deleted));
			return status;
		}

		public TransactionStatus RollBack()
		{
			if (status != TransactionStatus.Started)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started yet.");
			for (int i = undo.Count - 1; i >= 0; i--)
				undo[i]();
			document.openTransaction = null;
			document.postedFailures.Clear();
			return status = TransactionStatus.RolledBack;
		}

		public FailureHandlingOptions GetFailureHandlingOptions() => failureHandlingOptions;

		public void SetFailureHandlingOptions(FailureHandlingOptions options) { failureHandlingOptions = options; }

		public void Dispose()
		{
			if (status == TransactionStatus.Started)
				RollBack();
		}

		/// <summary>Runs the failures posted in this transaction through the preprocessor and the FailuresProcessing event.</summary>
		private FailureProcessingResult ProcessFailures()
		{
			var accessor = new FailuresAccessor(document, this);
			FailureProcessingResult result = FailureProcessingResult.Continue;
			if (accessor.GetFailureMessages().Count == 0)
				return result;
			if (failureHandlingOptions.preprocessor != null)
				result = failureHandlingOptions.preprocessor.PreprocessFailures(accessor);
			if (result == FailureProcessingResult.Continue && accessor.GetFailureMessages().Count > 0)
				result = document.Application?.RaiseFailuresProcessing(accessor) ?? result;
			return result;
		}
	}

	public class TransactionGroup : IDisposable
	{
		private readonly Document document;
		private TransactionStatus status = TransactionStatus.Uninitialized;
		internal readonly List<Action> undo = new List<Action>();

		public TransactionGroup(Document document, string name) { this.document = document; Name = name; }

		public TransactionGroup(Document document) : this(document, "") { }

		public string Name { get; }

		public bool IsValidObject => true;

		public TransactionStatus GetStatus() => status;

		public TransactionStatus Start()
		{
			if (status != TransactionStatus.Uninitialized)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group has already been started.");
			if (document.openTransaction != null)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction group cannot start inside an open transaction.");
			document.openGroups.Push(this);
			return status = TransactionStatus.Started;
		}

		/// <summary>
		/// Commit and Assimilate end the group the same way here, since no undo list is kept. In
		/// Revit, Commit leaves each inner transaction as its own undo item, while Assimilate
		/// merges them into one.
		/// </summary>
		public TransactionStatus Commit() => End(TransactionStatus.Committed);

		/// <summary>Like Commit, the transactions in it becoming one undo step.</summary>
		public TransactionStatus Assimilate() => End(TransactionStatus.Committed);

		public TransactionStatus RollBack()
		{
			End(TransactionStatus.RolledBack);
			for (int i = undo.Count - 1; i >= 0; i--)
				undo[i]();
			return status;
		}

		private TransactionStatus End(TransactionStatus result)
		{
			if (status != TransactionStatus.Started || document.openGroups.Count == 0 || document.openGroups.Peek() != this)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group is not the innermost started group.");
			if (document.openTransaction != null)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction is still open in the group.");
			document.openGroups.Pop();
			if (result == TransactionStatus.Committed && document.openGroups.Count > 0)
				document.openGroups.Peek().undo.AddRange(undo);
			return status = result;
		}

		public void Dispose()
		{
			if (status == TransactionStatus.Started && document.openTransaction == null && document.openGroups.Count > 0 && document.openGroups.Peek() == this)
				RollBack();
		}
	}

	public enum FailureProcessingResult { Continue, ProceedWithRollBack, ProceedWithCommit, WaitForUserInput }

	public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

	public interface IFailuresPreprocessor
	{
		FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
	}

	public partial class FailureHandlingOptions
	{
		internal IFailuresPreprocessor preprocessor;

		public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor)
		{
			preprocessor = failuresPreprocessor;
			return this;
		}
	}

	/// <summary>A warning or error the model reports while a transaction ends.</summary>
	public class FailureMessage
	{
		/// <summary>
		/// Made here from a description and a severity, while Revit makes a failure message from a
		/// registered failure definition id that carries both.
		/// </summary>
		public FailureMessage(string description, FailureSeverity severity = FailureSeverity.Warning)
		{
			Description = description;
			Severity = severity;
		}

		public string Description { get; }

		public FailureSeverity Severity { get; }
	}

	public partial class FailureMessageAccessor
	{
		internal FailureMessageAccessor(FailureMessage message) { Message = message; }

		internal FailureMessage Message { get; }

		public string GetDescriptionText() => Message.Description;

		public FailureSeverity GetSeverity() => Message.Severity;
	}

	public partial class Document
	{
		internal readonly List<FailureMessage> postedFailures = new List<FailureMessage>();

		/// <summary>Posts a failure to be processed when the open transaction ends.</summary>
		public void PostFailure(FailureMessage message)
		{
			if (!IsModifiable)
				throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Failures are posted inside a transaction.");
			// Nothing is returned here, while Revit's PostFailure gives a key for the posted
			// message.
			postedFailures.Add(message);
		}
	}

	public partial class FailuresAccessor
	{
		private readonly Document document;

		internal FailuresAccessor(Document document, Transaction transaction)
		{
			this.document = document;
			TransactionName = transaction.GetName();
		}

		public string TransactionName { get; }

		public Document GetDocument() => document;

		public string GetTransactionName() => TransactionName;

		public IList<FailureMessageAccessor> GetFailureMessages() => document.postedFailures.ConvertAll(m => new FailureMessageAccessor(m));

		public void DeleteWarning(FailureMessageAccessor failure)
		{
			if (failure.GetSeverity() != FailureSeverity.Warning)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The failure is not a warning.");
			document.postedFailures.Remove(failure.Message);
		}

		public void DeleteAllWarnings() => document.postedFailures.RemoveAll(m => m.Severity == FailureSeverity.Warning);

		public FailureSeverity GetSeverity()
		{
			FailureSeverity worst = FailureSeverity.None;
			foreach (FailureMessage m in document.postedFailures)
				if (m.Severity > worst)
					worst = m.Severity;
			return worst;
		}
	}
}
