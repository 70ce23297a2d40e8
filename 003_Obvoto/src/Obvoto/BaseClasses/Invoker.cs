/*
 * Runs ICommand objects one at a time, in FIFO order, on a background thread. AddCommand only
 * enqueues, and nothing runs until CheckForExecution starts a worker. The worker drains the queue
 * and clears isPending when it finds it empty. Every access to the queue and the flag is guarded
 * by a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Obvoto.BaseClasses
{
	#region Class Invoker
	public class Invoker
	{
		#region Fields
		/// <summary>
		/// Created lazily on first access to Instance.
		/// </summary>
		private static Invoker instance;
		private Queue<ICommand> m_Queue = new Queue<ICommand>();
		/// <summary>
		/// True while a worker thread exists or is about to start, and it keeps CheckForExecution
		/// from starting a second one.
		/// </summary>
		private bool isPending;
		#endregion

		public static Invoker Instance
		{
			get
			{
				if(instance == null)
					instance = new Invoker();
				return instance;
			}
		}

		#region Methods
		public void AddCommand(ICommand cmd)
		{
			lock(this){
				m_Queue.Enqueue(cmd); 
			}
		} 

		public void RemoveAllCommands()
		{
			lock(this){
				bool wasPending = isPending;
				isPending = true;
				m_Queue.Clear();
				isPending = wasPending;
			}
		}

		/// <summary>
		/// Rotates the queue once, re-enqueuing each entry that is not reference-equal to command,
		/// so order is kept and every match goes. For example, [A, B, A, C] minus A gives [B, C].
		/// </summary>
		public void RemoveCommand(ICommand command)
		{
			lock(this){
				bool wasPending = isPending;
				isPending = true;
				// Count is read under the lock, so it matches the entries present.
				int size = m_Queue.Count;
				for (int i = 0; i < size; i++)
				{
					ICommand temp = m_Queue.Dequeue();
					if(temp != command)
						m_Queue.Enqueue(temp);
				}
				isPending = wasPending;
			}
		}

		public void CheckForExecution()
		{
			lock(this){
				if(!isPending)
				{
					if(m_Queue.Count > 0)
					{
						// The flag is set before the thread starts, so a second call made before
						// the worker runs will not spawn another.
						isPending = true;
						Thread thread = new Thread(new ThreadStart(ExecuteCommand));
						thread.Start();
					}
				}
			}
		}

		private void ExecuteCommand()
		{
			try
			{
				isPending = true;
				while(true)
				{					
					ICommand myCommand;
					// The dequeue happens under the lock but Execute runs outside it, so other
					// threads can add or remove commands while a command runs.
					lock(this){
						if(m_Queue.Count == 0)
						{
							// The flag is cleared in the same locked section as the empty check,
							// so a command added afterwards is picked up by the next
							// CheckForExecution.
							isPending = false;
							break;
						}
						myCommand = m_Queue.Dequeue();
					}
					myCommand.Execute();
				}
			}
			catch(Exception ex)
			{
				// If a command throws, the worker stops and the remaining commands wait for the
				// next call to CheckForExecution.
				lock(this){
					isPending = false;
				}
				Common.WriteExceptionToEventLog(ex);
			}
		}
		#endregion
	}
	#endregion
}
