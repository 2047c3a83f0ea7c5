/*
 * Pulse-train settings; new PulseInfo() gives one 1 µs pulse, amplitude 1, period 10 µs, no delay,
 * while default(PulseInfo) leaves everything zero.
 */
namespace Zensalor.Core.Hardware
{
	/// <summary>
	/// Represents a list of pulses
	/// </summary>
	public record struct PulseInfo
	{
		public PulseInfo()
		{
			Amplitude = 1;
			Count = 1;
			DelayMicroseconds = 0;
			WidthMicroseconds = 1;
			PeriodMicroseconds = 10;
		}

		public double Amplitude { get; init; }
		public uint Count { get; init; }
		public int DelayMicroseconds { get; init; }
		public uint WidthMicroseconds { get; init; }
		public uint PeriodMicroseconds { get; init; }
	}
}
