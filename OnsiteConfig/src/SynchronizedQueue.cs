using System.Collections;
using System.Threading;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Thread-safe queue: Dequeue waits while the queue is empty and returns null once Stop was
	/// called, until Reset.
	/// </summary>
	public class SynchronizedQueue
	{
		private Queue m_queue = new Queue();
		private bool m_bStopped;

		public SynchronizedQueue()
		{
		}

		public void Enqueue(object obj)
		{
			lock( m_queue )
			{
				m_queue.Enqueue(obj);
				Monitor.Pulse(m_queue);
			}
		}

		public object Dequeue()
		{
			lock( m_queue )
			{
				while( !m_bStopped && m_queue.Count == 0 )
					Monitor.Wait(m_queue);
				if( m_bStopped )
					return null;
				return m_queue.Dequeue();
			}
		}

		public void Stop()
		{
			lock( m_queue )
			{
				m_bStopped = true;
				Monitor.PulseAll(m_queue);
			}
		}

		public void Reset()
		{
			lock( m_queue )
				m_bStopped = false;
		}
	}
}
