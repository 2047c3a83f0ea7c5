/*
 * Names the acquisition modes that a data source can be started in.
 */
namespace Zensalor.Framework
{
	public enum AcquisitionModes
	{
		Default,
		Monitor,
		FileStream,
		TimeLapse
	}
}
