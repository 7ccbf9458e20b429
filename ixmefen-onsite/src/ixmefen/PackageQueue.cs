using System.Collections;

namespace com.welnotia.ixmefen
{
	/// <summary> IXMEFENPackage Queue 
	/// </summary>
	public class PackageQueue : SynchronizedQueue
	{
		/// <summary>
		/// Access is synchronized by the base queue; getPackage casts, so only IXMEFENPackage items may
		/// be queued.
		/// </summary>
		public PackageQueue():base()
		{}
		/// <summary> Queues a package
		/// </summary>
		/// <param name="package"></param>
		public void queuePackage(IXMEFENPackage package)
		{
			this.Enqueue(package);
		}
		public IXMEFENPackage getPackage()
		{
			return (IXMEFENPackage)this.Dequeue();
		}
	}
}
