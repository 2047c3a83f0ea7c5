using System;
using System.Runtime.InteropServices;

namespace Zensalor.Framework.IO
{
	/// <summary>
	/// Matches the 12-byte entry layout of a classic TIFF directory entry.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	public struct TiffTag
	{
		[FieldOffset(0)] public ushort Id;
		[FieldOffset(2)] public ushort Type;
		[FieldOffset(4)] public uint Count;
		[FieldOffset(8)] public uint Value;
	}

	/// <summary>
	/// The 20-byte BigTIFF entry layout, with 64-bit count and value fields.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	public struct BigTiffTag
	{
		[FieldOffset(0)] public ushort Id;
		[FieldOffset(2)] public ushort Type;
		[FieldOffset(4)] public ulong Count;
		[FieldOffset(12)] public ulong Value;
	}

	public struct GsdAuxInfo
	{
		public short nChanNum;                   // channel number
		public short nRate;                             // samples in one second
		public short nOffset;                    // analog offset (attribute / 64)
		public short nChNext;                    // sample offset for next channel
		public short nTimeNext;                  // sample offset for next time
		public ushort nFrameSize;                        // frame size (in byte)
		public short nShift;                     // 1 analog data left shift (attribute / 64)
		public byte nUnit;                              // analog unit
		public byte nDevice; // analog unit and  analog device
		public short nAmp;                               // amplification (attribute / 64)
		public short nAnaOfst;                   // actual pixel value of analog offset
	}

	/// <summary>
	/// Field order and the fixed string sizes set the binary layout, so fields must not be
	/// reordered.
	/// </summary>
	public struct GsdFormInfo
	{
		public short nDataXsize;                 // horizontal pixel number
		public short nDataYsize;                 // vertical pixel number
		public short nLeftSkip;                  // horizontally skipped pixels (header)
		public short nTopSkip;                   // vertically skipped pixels (header)
		public short nImgXsize;                  // data horizontal pixel number
		public short nImgYsize;                  // data vertical pixel number
		public ushort nFrameSize;                        // image frame size (in byte)
		public short nOrgImgXsize;               // data horizontal pixel number
		public short nOrgImgYsize;               // data vertical pixel number
		public ushort nOrgFrmSize;                               // original image frame size
		public short nShift;                     // 1 pixel data left shift(attribute / 64)
		public short nDummy;                     // pixel data left shift(reserved)
		public float dAverage; // average of frame pixel data
		public float dSampleTime; // data sampling time
		public float dOrgSampleTime; // original data sampling time
		public short nSE_int;                    // shutter pulse sample interval
		public short nSE_sample;                 // number of shutter pulse sample
		public short nSE_delay;                  // shutter delay time
		public ushort nPrivateMark;                      // offset from beginning of OPT
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string chDate; // recording date and time
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
		public string chDum; // date in reverse hpf only(reserved)
	}
}
