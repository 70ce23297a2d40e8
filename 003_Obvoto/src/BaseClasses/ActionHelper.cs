/*
 * Runs actions later on thread-pool timers and merges repeated requests for the same delegate into
 * one run. Each delegate has at most one pending one-shot timer in the timers table. A new request
 * either pushes that timer's due time back or, with enableIntermediateSteps, leaves it alone so it
 * fires on the earlier schedule. Typed actions also collect their arguments in the parameters
 * table. EventTimerCallback removes both entries before calling the delegate, and every access to
 * the two tables happens under lockObject.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BaseClasses
{
	public static class ActionHelper
	{
		public static void DelayAction(Action action, TimeSpan delay)
		{
			ExecuteAsync(action, delay);
		}

		/// <summary>
		/// With async false the action runs at once on the caller's thread and delay is ignored.
		/// </summary>
		public static void Execute(Action action, bool async = true, TimeSpan? delay = null)
		{
			if(async) {
				ExecuteAsync(action, delay);
			}
			else {
				action.Invoke();
			}
		}
		
		/// <summary>
		/// Delegates that wrap the same method on the same target compare equal, so they share one
		/// entry here.
		/// </summary>
		private static Dictionary<System.Delegate, System.Threading.Timer> timers = new Dictionary<System.Delegate, System.Threading.Timer>();
		
		/// <summary>
		/// Example with a 500 ms delay: calls at 0 ms and 300 ms run the action once, at about 800
		/// ms. With enableIntermediateSteps true, the second call leaves the timer alone and it
		/// fires at about 500 ms.
		/// </summary>
		public static void ExecuteAsync(Action action, TimeSpan? delay = null, bool enableIntermediateSteps = false)
		{
			if(!delay.HasValue) {
				delay = TimeSpan.FromMilliseconds(0);
			}
			
			bool lockTaken = false;
			try {
				System.Threading.Monitor.Enter(lockObject, ref lockTaken);
				
				System.Threading.Timer tmr;
				if(!timers.TryGetValue(action, out tmr)) {
					// A period of -1 ms makes the timer fire only once, and the delegate itself is
					// the state handed to EventTimerCallback.
					tmr = new Timer(EventTimerCallback<object>, action, delay.Value, TimeSpan.FromMilliseconds(-1));
					timers.Add(action, tmr);
				}
				
				if(!enableIntermediateSteps) {
					// Restarting the due time folds a burst of calls into one run. On the first
					// call it only repeats the due time just set.
					tmr.Change(delay.Value, TimeSpan.FromMilliseconds(-1));
				}
			}
			finally {
				if(lockTaken) {
					System.Threading.Monitor.Exit(lockObject);
				}
			}
		}
		
		public static void ExecuteAsync<T>(Action<T> action, T parameter, TimeSpan? delay = null, bool enableIntermediateSteps = false, IEqualityComparer<T> comparer = null)
		{
			ExecuteAsyncInternal(action, parameter, delay, enableIntermediateSteps, comparer);
		}
		
		public static void ExecuteAsync<T>(Func<T, Task> action, T parameter, TimeSpan? delay = null, bool enableIntermediateSteps = false, IEqualityComparer<T> comparer = null)
		{
			ExecuteAsyncInternal(action, parameter, delay, enableIntermediateSteps, comparer);
		}
		
		static readonly Dictionary<System.Delegate, List<object>> parameters = new Dictionary<System.Delegate, List<object>>();
		
		private static void ExecuteAsyncInternal<T>(System.Delegate action, T parameter, TimeSpan? delay = null, bool enableIntermediateSteps = false, IEqualityComparer<T> parameterComparer = null)
		{
			if(!delay.HasValue) {
				delay = TimeSpan.FromMilliseconds(0);
			}
			
			bool lockTaken = false;
			try {
				System.Threading.Monitor.Enter(lockObject, ref lockTaken);
				
				var parameterList = parameters.GetOrCreate(action);
				// Without a comparer only the newest argument is kept, so a burst runs the action
				// once with the last value. With a comparer, an argument equal to a queued one
				// replaces it in place and others are appended, so the action runs once per
				// distinct argument, in first-queued order.
				if(parameterComparer == null) {
					parameterList.Clear();
					parameterList.Add(parameter);
				}
				else {
					bool inserted = false;
					for(int listIndex = 0; listIndex < parameterList.Count; listIndex ++) {
						var itemFromList = parameterList[listIndex];
						if(itemFromList is T) {
							T itemFromListT = (T)itemFromList;
	
							if(parameterComparer.Equals(itemFromListT, parameter)) {
								parameterList[listIndex] = parameter;
								inserted = true;
								break;
							}
						}
					}
					
					if(!inserted) {
						// no similar item exists
						parameterList.Add(parameter);
					}
				}
				
				System.Threading.Timer tmr;
				if(!timers.TryGetValue(action, out tmr)) {
					tmr = new Timer(EventTimerCallback<T>, action, delay.Value, TimeSpan.FromMilliseconds(-1));
					timers.Add(action, tmr);
				}
				
				if(!enableIntermediateSteps) {
					tmr.Change(delay.Value, TimeSpan.FromMilliseconds(-1));
				}
			}
			finally {
				if(lockTaken) {
					System.Threading.Monitor.Exit(lockObject);
				}
			}
		}
		
		/// <summary>
		/// The state is the delegate, and only the branch matching its delegate type acts. For a
		/// plain Action, T is object and both typed casts give null.
		/// </summary>
		private static void EventTimerCallback<T>(object state)
		{
			Action normalAction = state as Action;
			if(normalAction != null) {
				bool lockTaken = false;
				try {
					System.Threading.Monitor.Enter(lockObject, ref lockTaken);
					if(timers.ContainsKey(normalAction)) {
						Timer timer = timers[normalAction];			
						if(timer != null) {
							// Removing the entry first means a later request creates a fresh timer
							// instead of changing this disposed one.
							timers.Remove(normalAction);
							timer.Dispose();
						}
					}
				}
				finally {
					if(lockTaken) {
						System.Threading.Monitor.Exit(lockObject);
					}
				}
				normalAction.Invoke();	
			}
			
			Action<T> actionT = state as Action<T>;
			if(actionT != null) {
				bool lockTaken = false;
				try {
					System.Threading.Monitor.Enter(lockObject, ref lockTaken);
					
					if(timers.ContainsKey(actionT)) {
						Timer timer = timers[actionT];			
						if(timer != null) {
							timers.Remove(actionT);
							timer.Dispose();
						}
					}
					
					if(parameters.ContainsKey(actionT)) {
						var paramList = parameters[actionT];
						// The list leaves the table before the calls, so a call made inside the action
						// queues its parameter for a new run.
						parameters.Remove(actionT);
						foreach(var param in paramList) {
							// Typed actions run while lockObject is held, so other requests wait
							// until they return. A call from inside the action on this thread
							// still gets in, because Monitor is reentrant.
							actionT.Invoke((T)param);
						}
					}
				}
				finally {
					if(lockTaken) {
						System.Threading.Monitor.Exit(lockObject);
					}
				}
			}
			
			Func<T, Task> taskAction = state as Func<T, Task>;
			if(taskAction != null) {
				bool lockTaken = false;
				try {
					System.Threading.Monitor.Enter(lockObject, ref lockTaken);
					
					if(timers.ContainsKey(taskAction)) {
						Timer timer = timers[taskAction];			
						if(timer != null) {
							timers.Remove(taskAction);
							timer.Dispose();
						}
					}
					
					if(parameters.ContainsKey(taskAction)) {
						var paramList = parameters[taskAction];
						// The list leaves the table before the calls, so a call made inside the action
						// queues its parameter for a new run.
						parameters.Remove(taskAction);
						foreach(var param in paramList) {
							taskAction.Invoke((T)param);
						}
					}
				}
				finally {
					if(lockTaken) {
						System.Threading.Monitor.Exit(lockObject);
					}
				}
			}
		}
		
		static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key) where TValue : new()
		{
			TValue value;
			if(!dict.TryGetValue(key, out value)) {
				value = new TValue();
				dict.Add(key, value);
			}
			return value;
		}
		
		static object lockObject = new object();
	}
}
