/*
 * Writes timestamped, thread-tagged debug lines under one shared lock. Once SetTraceFile opens a
 * file, every line goes there. Otherwise a line goes to the given StreamWriter, or else to stdout
 * or stderr according to the target code. Calling SetTraceFile with null closes the file. Setting
 * a second file without clearing the first one throws.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace TIBCO.EMS
{
	// used for debugging only
	
	
	internal class Trace
	{
		private static StreamWriter traceFileStream = null;
		private static String fileName = null;

		private static object traceLock = new Object();
		/// <summary>
		/// Only setDoMills(false) changes this, because true is ignored, so once milliseconds are
		/// dropped they stay dropped.
		/// </summary>
		private static bool doMill = true;

		internal const short _TRACE_TARGET_NONE   = 0;
		internal const short _TRACE_TARGET_STDOUT = 1;
		internal const short _TRACE_TARGET_STDERR = 2;
		internal const short NONE = _TRACE_TARGET_NONE;

		private static void Write(StreamWriter tracer, short traceTarget, String format, Object[] args)
		{
			lock(traceLock)
			{
				String thName = null;
				// The thread name comes from the "name" named data slot if a value was stored
				// there; otherwise the brackets hold only the hash code.
				LocalDataStoreSlot slot = Thread.GetNamedDataSlot("name");

				if (slot != null)
				{
					if (Thread.GetData(slot) != null)
					{
						thName = Thread.GetData(slot).ToString();
					}
				}

				try
				{ 
					String str=null;
					if (doMill==true )
					{
						str += System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
					}
					else
					{
						str += System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
					}

					// With hash code 12 and name "rx", this appends " [12 rx] [TIBCO EMS]: [.NET]
					// " after the timestamp.
					str += " [" + Thread.CurrentThread.GetHashCode() + " " + (thName != null ? thName : "") + "] [TIBCO EMS]: [.NET] ";

					// With null args, the format text is written verbatim and its braces are not
					// parsed.
					if (args != null)
						str += String.Format(format, args);
					else
						str += format;

					if (traceFileStream != null)
					{
						traceFileStream.WriteLine(str);
						traceFileStream.Flush();			
					}
					else
					{
						// Only _TRACE_TARGET_STDOUT selects Console.Out; any other value,
						// including NONE, goes to Console.Error.
						TextWriter currentStream = (tracer!=null ? tracer : (traceTarget == _TRACE_TARGET_STDOUT ? Console.Out : Console.Error));
						currentStream.WriteLine(str);
						currentStream.Flush();
					}
				}
				catch (Exception e)
				{
					// Errors from formatting or writing are printed to the console and not passed
					// on to the caller.
					Console.WriteLine(e.ToString());
					Console.WriteLine("ERROR, unable to trace:" + format);
					if (args != null)
						for (int i=0; i<args.Length; i++) Console.WriteLine(args[i]);
				}
			}
		}

		public static void setDoMills(bool doMillis)
		{
			if (doMillis==false) 
			{
				doMill = doMillis;
			}
		}

		public static void Write(short traceTarget, String format, params Object[] args)
		{
			Write(null, traceTarget, format, args);
		}

		public static void Write(StreamWriter tracer, String format, params Object[] args)
		{
			Write(tracer, _TRACE_TARGET_STDERR, format, args);
		}

		public static void SetTraceFile(String fileName)
		{
			lock(traceLock)
			{
				if (traceFileStream != null && fileName==null)
				{
					// The notice is logged before closing so it lands in the file; Write re-enters
					// traceLock on the same thread, which lock allows.
					Write(traceFileStream, "setTraceFile invoked with fileName=null", null);
					traceFileStream.Close();
					traceFileStream = null;
					Trace.fileName = null;
				}
				else if (traceFileStream != null && fileName!=null)
				{
					throw new InvalidOperationException(
						"The trace file has already been set to: " + Trace.fileName);
				}else if( fileName != null)
				{
					// Opens the file in append mode, keeping its existing contents; a null name
					// when no file is open does nothing.
					traceFileStream = new StreamWriter(fileName, true);
					traceFileStream.AutoFlush = true;
					Trace.fileName = fileName;
					Write(traceFileStream, "setTraceFile invoked with fileName={0}", new Object[] { fileName });
				}
			}
		}
	}
}
