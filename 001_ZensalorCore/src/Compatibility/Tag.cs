/*
 * Legacy dataset tag; the reader copies only Name into datasets.
 */
namespace Zensalor.Core.Compatibility
{
	[Serializable]
	public class Tag
	{
		public string Name { get; set; }

	}
}
