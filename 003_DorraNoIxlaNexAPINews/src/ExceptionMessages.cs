using System;

namespace DorraNo.IxlaNex.API.News {
	/// <summary>
	/// UID Already In Use exception
	/// </summary>
	public class UIDAlreadyInUseException : Exception {
		/// <summary>
		/// Constructors are internal, so only this library creates these exceptions; callers may
		/// only catch them.
		/// </summary>
		internal UIDAlreadyInUseException(String msg) : base(msg) { }
	}

	/// <summary>
	/// User not logged in exception
	/// </summary>
	public class NotLoggedInException : Exception {
		/// <summary>
		/// The message is fixed; no caller text is added.
		/// </summary>
		internal NotLoggedInException() : base("Session is not been established yet.") { }
	}

	/// <summary>
	/// Property is read only, further modify is not allowed
	/// </summary>
	public class PropertyReadOnlyException : Exception {
		/// <summary>
		/// The message is the given property name followed by " is read only.", so pass a name, not
		/// a sentence.
		/// </summary>
		internal PropertyReadOnlyException(String msg) : base(msg + " is read only.") { }
	}

	/// <summary>
	/// Busy exception. Busy chatting by another user via AQL.
	/// </summary>
	public class BusyException : Exception {
		/// <summary>
		/// Raised while the remote side is busy chatting with another user through AQL.
		/// </summary>
		internal BusyException(String msg) : base(msg) { }
	}
	/// <summary>
	/// Out of Alert
	/// </summary>
	public class OutOfAlertException : Exception {
		/// <summary>
		/// Raised when no further alerts can be allocated.
		/// </summary>
		internal OutOfAlertException(String msg) : base(msg) { }
	}
	/// <summary>
	/// Out of Comm channels
	/// </summary>
	public class OutOfCommChannelException : Exception {
		/// <summary>
		/// Raised when no further communication channels can be allocated.
		/// </summary>
		internal OutOfCommChannelException(String msg) : base(msg) { }
	}
	/// <summary>
	/// No result found.
	/// </summary>
	public class NoResultException : Exception {
		/// <summary>
		/// Raised when a query finishes without a result, rather than returning an empty set.
		/// </summary>
		internal NoResultException(String msg) : base(msg) { }
	}
	/// <summary>
	/// Query Error, unknown reason
	/// </summary>
	public class QueryErrorException : Exception {
		internal QueryErrorException(String msg) : base(msg) { }
	}
	/// <summary>
	/// Refine Query Error, unknown reason
	/// </summary>
	public class RefineQueryErrorException : Exception {
		internal RefineQueryErrorException(String msg) : base(msg) { }
	}
	/// <summary>
	/// Search Engine Error, unknown cause
	/// </summary>
	public class SearchEngineErrorException : Exception {
		internal SearchEngineErrorException(String msg) : base(msg) { }
	}
	/// <summary>
	/// Unable connect to data server
	/// </summary>
	public class ConnectionFailureException : Exception {
		internal ConnectionFailureException(String msg) : base(msg) { }
	}
	/// <summary>
	/// Story read error, can't read the caption
	/// </summary>
	public class StoryReadErrorException : Exception {
		/// <summary>
		/// Raised when a story's caption cannot be read.
		/// </summary>
		internal StoryReadErrorException(String msg) : base(msg) { }
	}
	/// <summary>
	/// The resource can not be found, such as xsl file or html file
	/// </summary>
	public class ResourceNotFoundErrorException : Exception {
		internal ResourceNotFoundErrorException(String msg) : base(msg) { }
	}

	/// <summary>
	/// The style sheet could not be found, page generation is not completed
	/// </summary>
	public class StyleSheetNotFoundErrorException : Exception {
		/// <summary>
		/// Page generation stops without finishing when the style sheet is missing.
		/// </summary>
		internal StyleSheetNotFoundErrorException(String msg) : base(msg) { }
	}

	/// <summary>
	/// Disconnected
	/// </summary>
	public class DisconnectedException : Exception {
		internal DisconnectedException(String msg) : base(msg) { }
	}

	/// <summary>
	/// Connection error
	/// </summary>
	public class ConnectionException : Exception {
		internal ConnectionException(String msg) : base(msg) { }
	}

	/// <summary>
	/// User stopped procssing
	/// </summary>
	public class StoppedException : Exception {
		/// <summary>
		/// Raised when the user stops processing, so callers can tell it apart from a failure.
		/// </summary>
		internal StoppedException(String msg) : base(msg) { }
	}

}
