/*
 * Two sequential-layout structs whose fields are read as fixed-width shorts, ushorts, floats and
 * bytes in declared order. Field order and types decide their byte positions when marshalled, so
 * reordering or retyping any field shifts every later one.
 */
using System.Runtime.InteropServices;

namespace Zensalor.Core.IO
{
    public struct GsdFormInfo
    {
        public short nDataXsize;
        public short nDataYsize;
        public short nLeftSkip;
        public short nTopSkip;
        public short nImgXsize;
        public short nImgYsize;
        public ushort nFrameSize;
        public short nOrgImgXsize;
        public short nOrgImgYsize;
        public ushort nOrgFrmSize;
        public short nShift;
        public short nDummy;
        public float dAverage;
        public float dSampleTime;
        public float dOrgSampleTime;
        public short nSE_int;
        public short nSE_sample;
        public short nSE_delay;
        public ushort nPrivateMark;
        /// <summary>
        /// When marshalled, these strings occupy inline fixed character buffers of 20 and 8
        /// characters instead of references.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string chDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string chDum;
    }

    public struct GsdAuxInfo
    {
        public short nChanNum;
        public short nRate;
        public short nOffset;
        public short nChNext;
        public short nTimeNext;
        public ushort nFrameSize;
        public short nShift;
        public byte nUnit;
        public byte nDevice;
        public short nAmp;
        public short nAnaOfst;
    }
}
