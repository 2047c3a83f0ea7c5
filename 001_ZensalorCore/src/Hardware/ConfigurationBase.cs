/*
 * Data-contract base that IHardwareDevice constrains its configuration type to.
 */
using System.Runtime.Serialization;

namespace Zensalor.Core.Hardware
{
	[DataContract]
	public abstract class ConfigurationBase
	{
		public ConfigurationBase()
		{ }
	}
}
