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
		/// Lazily created in Instance without a lock, so two threads calling it at the same time
		/// may each create an instance.
		/// </summary>
		private static Invoker instance;
		private Queue<ICommand> m_Queue = new Queue<ICommand>();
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
			// Set so CheckForExecution starts no worker while the queue is being changed.
			isPending = true;
			lock(this){
				m_Queue.Clear();
			}
			isPending = false;
		}

		public void RemoveCommand(ICommand command)
		{
			isPending = true;
			// Count is read before the lock, so commands enqueued meanwhile are not examined.
			int size = m_Queue.Count;
			lock(this){
				// Rotating exactly size entries keeps the order of the remaining commands and
				// removes every occurrence of the command.
				for (int i = 0; i < size; i++)
				{
					ICommand temp = m_Queue.Dequeue();
					if(temp != command)
						m_Queue.Enqueue(temp);
				}
			}
			isPending = false;
		}

		/// <summary>
		/// Starts a new worker thread only when no worker is running or removal is under way and
		/// the queue is not empty.
		/// </summary>
		public void CheckForExecution()
		{
			if(!isPending)
			{
				if(m_Queue.Count > 0)
				{
					Thread thread = new Thread(new ThreadStart(ExecuteCommand));
					thread.Start();
				}
			}
		}

		private void ExecuteCommand()
		{
			try
			{
				isPending = true;
				while(m_Queue.Count > 0)
				{					
					ICommand myCommand;
					lock(this){
						// The command runs outside the lock so AddCommand is not blocked while it
						// executes.
						myCommand = m_Queue.Dequeue();
					}
					myCommand.Execute();
				}
				isPending = false;
			}
			catch(Exception ex)
			{
				// If a command throws, isPending stays true and later calls to CheckForExecution
				// start no worker.
				Common.WriteExceptionToEventLog(ex);
			}
		}
		#endregion
	}
	#endregion
}
