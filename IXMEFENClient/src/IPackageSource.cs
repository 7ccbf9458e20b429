using System.Collections;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Summary description for IPackageSource.
	/// </summary>
	public interface IPackageSource
	{
		/// <summary>
		/// bRename is passed on to the implementation, which returns an ArrayList.
		/// </summary>
		ArrayList CleanUp(ArrayList arrPackageFiles, bool bRename);
	}
}
