using ZACSCommon;
using ZAData;


namespace ZENLAVO
{
	/// <summary>
	/// Base Datastore for all ZA modules libraries.
	/// </summary>
	public class ZADatastore : Embeddedstore
	{
		/// <summary>
		/// The key that registers the ZAData assembly, and that SQLScripts lookups go through.
		/// </summary>
		protected const string ASSEMBLY = "ZAData";

		protected ZADatastore()
		{
			// The ZAData assembly is registered under ASSEMBLY so Get can find embedded resources
			// in it by name.
			AddAssembly(ASSEMBLY, typeof(LoaderClass).Assembly);
		}
	}
}
