/*
 * Wraps an event handler so that the event source only weakly references the handler's target
 * object. A proxy delegate of the event's own type is bound to a wrapper object. When the event
 * fires, the proxy resolves the target from the weak reference and calls the original method
 * through an open-instance delegate, passing the target explicitly. Once the target has been
 * collected, the proxy hands itself to the caller's cleanup action so the caller can unsubscribe
 * it.
 */
#region

using System;
using System.Reflection;

#endregion

namespace Tellevex.Ralrivik.Commons.Interactivity
{
	/// <summary>
	///   Wrap eventhandler to create a weak eventhandler.
	/// </summary>
	public static class WeakEventHandler
	{
		#region Nested type: WeakEventHandlerImpl

		private class WeakEventHandlerImpl
		{
			/// <summary>
			/// The only link to the subscriber; the wrapper holds no strong reference to it, so the
			/// subscriber can still be collected.
			/// </summary>
			protected readonly WeakReference MWrTarget;
			protected Delegate MOpenEventHandler;

			public WeakEventHandlerImpl(Delegate d)
			{
				// d.Target is non-null here because Create returns handlers for static methods
				// before constructing a wrapper.
				MWrTarget = new WeakReference(d.Target);
			}

			public bool Match(Delegate strongEventHandler)
			{
				// After the target is collected, MWrTarget.Target is null, so this no longer
				// matches a handler bound to a live object.
				return MWrTarget.Target == strongEventHandler.Target &&
				       MOpenEventHandler.Method == strongEventHandler.Method;
			}
		}

		/// <summary>
		///   Proxy that forwards events to a weakly referenced target and
		///   supports custom event delegate types.
		/// </summary>
		private sealed class WeakEventHandlerImpl<TEventHandler> : WeakEventHandlerImpl where TEventHandler : class
		{
			private readonly Action<TEventHandler> _mCleanup;
			private readonly TEventHandler _mProxyHandler;

			private WeakEventHandlerImpl(Delegate strongEventHandler, Action<TEventHandler> cleanup) : base(strongEventHandler)
			{
				_mCleanup = cleanup;
				Type targetType = strongEventHandler.Target.GetType();

				Type eventHandlerType = typeof (TEventHandler);
				// For EventHandler<T>, this takes T. Otherwise it reads the second parameter of
				// Invoke, so a plain EventHandler yields EventArgs.
				Type argsType = eventHandlerType.IsGenericType
				                	? eventHandlerType.GetGenericArguments()[0]
				                	: eventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType;

				// ProxyInvoke is closed over the concrete target and args types so it can cast
				// MOpenEventHandler to the matching OpenEventHandler type.
				MethodInfo proxyInvokeMethod = typeof (WeakEventHandlerImpl<TEventHandler>).GetMethod("ProxyInvoke",
				                                                                          BindingFlags.Instance |
				                                                                          BindingFlags.NonPublic).MakeGenericMethod(
				                                                                          	new[] {targetType, argsType});
				// The proxy is bound to this wrapper, so the event source keeps the wrapper alive
				// rather than the subscriber.
				_mProxyHandler =
					(TEventHandler) (object) Delegate.CreateDelegate(eventHandlerType, this, proxyInvokeMethod);

				Type openEventHandlerType = typeof (OpenEventHandler<,>).MakeGenericType(strongEventHandler.Target.GetType(), argsType);
				// Passing null as the target makes this an open-instance delegate: the instance is
				// supplied as the first argument on each call.
				MOpenEventHandler = Delegate.CreateDelegate(openEventHandlerType, null, strongEventHandler.Method);
			}

			public static TEventHandler Create(TEventHandler eh, Action<TEventHandler> cleanup)
			{
				var strongEventHandler = (Delegate) (object) eh;
				// Static-method handlers keep no object alive, so they are returned unwrapped.
				if (strongEventHandler.Target == null)
				{
					return eh;
				}

				var result = new WeakEventHandlerImpl<TEventHandler>(strongEventHandler, cleanup);
				return result._mProxyHandler;
			}

			private void ProxyInvoke<TTarget, TEventArgs>(object sender, TEventArgs e)
				where TTarget : class
				where TEventArgs : EventArgs
			{
				var target = (TTarget) MWrTarget.Target;

				if (target != null)
				{
					((OpenEventHandler<TTarget, TEventArgs>) MOpenEventHandler).Invoke(target, sender, e);
				}
				else
				{
					// The proxy is passed to cleanup so the caller can remove exactly the delegate
					// it subscribed.
					_mCleanup(_mProxyHandler);
				}
			}
		}

		#endregion

		private delegate void OpenEventHandler<TTarget, in TEventArgs>(TTarget target, object sender, TEventArgs eventArgs)
			where TTarget : class
			where TEventArgs : EventArgs;

		/// <summary>
		///   Wrap the eventhandler to create a weak eventhandler.
		/// </summary>
		public static EventHandler Wrap(EventHandler eh, Action<EventHandler> cleanup)
		{
			return WeakEventHandlerImpl<EventHandler>.Create(eh, cleanup);
		}

		/// <summary>
		///   Wrap the customer defined eventhandler to create a weak eventhandler.
		/// </summary>
		public static TEventHandler Wrap<TEventHandler>(TEventHandler eh, Action<TEventHandler> cleanup) where TEventHandler : class
		{
			return WeakEventHandlerImpl<TEventHandler>.Create(eh, cleanup);
		}

		/// <summary>
		///   Wrap the generic eventhandler to create a weak eventhandler.
		/// </summary>
		public static EventHandler<TEventArgs> Wrap<TEventArgs>(EventHandler<TEventArgs> eh, Action<EventHandler<TEventArgs>> cleanup)
			where TEventArgs : EventArgs
		{
			return WeakEventHandlerImpl<EventHandler<TEventArgs>>.Create(eh, cleanup);
		}

		/// <summary>
		///   Internal use, match weak and strong eventhandler
		/// </summary>
		public static bool Match(Delegate weakEventHandler, Delegate strongEventHandler)
		{
			// The weakEventHandler argument must be a proxy returned by Wrap, because its Target
			// is the wrapper instance.
			return ((WeakEventHandlerImpl) weakEventHandler.Target).Match(strongEventHandler);
		}
	}
}
