/*
 * Supplies ready-made colour maps, each built fresh on every property read from a new list of
 * stops, so a caller may edit the one it receives without touching anyone else's. Every map here
 * starts at key 0, ends at 255 and rises strictly, so each palette has 256 entries. Alpha is
 * blended like the colour channels, so a stop with alpha below 255 fades the palette towards
 * transparency around its key. No display name contains a comma, so each map survives the
 * ConvertToString and FromString round trip.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Zensalor.Framework.Data
{
    public static class ColorMaps
    {

        /// <summary>
        /// There is one 255-step segment from black to white, and entry i has R = G = B =
        /// truncate(255·i/255) = i.
        /// </summary>
        public static ColorMap Gray
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                   new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255, 0, 0, 0)),
                   new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255, 255, 255, 255))
                };
                return new ColorMap("Gray", thresholds);
            }
        }
        /// <summary>
        /// White to red covers entries 0–127, and red to dark red covers 128–254 before the final
        /// stop. At entry 192, j = 64 of 127 steps gives R = 255 − 127·64/127 = 191.
        /// </summary>
        public static ColorMap Red
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,255,255,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,255,0,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,128,0,0))
                };
                return new ColorMap("Red", thresholds);
            }
        }

        /// <summary>
        /// This has the same stop layout as Red on the green channel, so entry 192 has G = 191 with
        /// R and B at 0.
        /// </summary>
        public static ColorMap Green
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,255,255,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,0,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,0,128,0))
                };
                return new ColorMap("Green", thresholds);
            }
        }

        /// <summary>
        /// This has the same stop layout as Red on the blue channel, so entry 192 has B = 191 with
        /// R and G at 0.
        /// </summary>
        public static ColorMap Blue
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,255,255,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,0,0,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,0,0,128))
                };
                return new ColorMap("Blue", thresholds);
            }
        }

        /// <summary>
        /// Four segments of 64, 64, 64 and 63 steps run through dark blue, blue, white at entry
        /// 128, red, and dark red at 255.
        /// </summary>
        public static ColorMap BlueWhiteRed
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,0,0,128)),
                    new Core.SerializableKeyValuePair<byte, Color>(64, Color.FromArgb(255,0,0,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,255,255,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,255,0,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,128,0,0))
                };
                return new ColorMap("Blue-White-Red", thresholds);
            }
        }

        /// <summary>
        /// The middle stop has alpha 0, so the palette is transparent at entry 128. At entry 64 the
        /// factor is 0.5, giving A = R = G = truncate(127.5) = 127 and B = 255, a half-transparent
        /// light blue.
        /// </summary>
        public static ColorMap BlueRed
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,0,0,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(0,255,255,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,0,0))
                };
                return new ColorMap("Blue-Red", thresholds);
            }
        }

        /// <summary>
        /// Five opaque stops rise from black at 0 to pale yellow at 255 through purple, pink and
        /// orange, in segments of 64, 64, 64 and 63 steps.
        /// </summary>
        public static ColorMap Magma
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,0,0,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(64, Color.FromArgb(255,100,25,127)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,200,60,115)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,253,161,110)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,251,251,190))
                };
                return new ColorMap("Magma", thresholds);
            }
        }

        /// <summary>
        /// Hue stops with 43, 42, 43, 43, 42 and 42 steps add up to 255. The first and last stops
        /// are both pure red, so the palette ends where it began.
        /// </summary>
        public static ColorMap HSV
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,255,0,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(43, Color.FromArgb(255,255,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(85, Color.FromArgb(255,0,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,0,255,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(171, Color.FromArgb(255,0,0,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(213, Color.FromArgb(255,255,0,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,0,0))
                };
                return new ColorMap("HSV", thresholds);
            }
        }

        /// <summary>
        /// Magenta, blue, green, yellow and red are spaced 64 apart, with a 63-step last segment.
        /// </summary>
        public static ColorMap Rainbow
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,255,0,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(64, Color.FromArgb(255,0,0,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,0,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,255,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,0,0))
                };
                return new ColorMap("Rainbow", thresholds);
            }
        }

        /// <summary>
        /// The red stop sits at 127 rather than 128, so the first segment gives 127 entries and the
        /// second gives 128 before the final blue-violet stop.
        /// </summary>
        public static ColorMap Time
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Colors.White),
                    new Core.SerializableKeyValuePair<byte, Color>(127, Colors.Red),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,14,0,176))
                };
                return new ColorMap("Time", thresholds);
            }
        }

        /// <summary>
        /// Five opaque stops rise from near black through teal and sand to near white, spaced 64
        /// apart.
        /// </summary>
        public static ColorMap Workbench
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,19,13,27)),
                    new Core.SerializableKeyValuePair<byte, Color>(64, Color.FromArgb(255,32,88,96)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,74,182,156)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,240,214,144)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,255,252))
                };
                return new ColorMap("Workbench", thresholds);
            }
        }

        /// <summary>
        /// The first stop is fully transparent black, so low values vanish. At entry 64 the factor
        /// is 0.5, giving A = G = 127 with R and B at 0. From 128 upward green, yellow, red and
        /// pink are opaque.
        /// </summary>
        public static ColorMap BVAnalyzer
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(0,0,0,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,0,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,255,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(224, Color.FromArgb(255,255,0,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,128,128))
                };
                return new ColorMap("BV Analyzer", thresholds);
            }
        }

        /// <summary>
        /// Segments of 16, 32, 16, 64, 64, 32, 16 and 15 steps surround a fully transparent cyan
        /// stop at 128. The low half runs through purples and blues and the high half through
        /// green, yellow, red and pink, all opaque away from the centre.
        /// </summary>
        public static ColorMap BVAnalyzerBipolar
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,96,0,114)),
                    new Core.SerializableKeyValuePair<byte, Color>(16, Color.FromArgb(255,106, 17, 181)),
                    new Core.SerializableKeyValuePair<byte, Color>(48, Color.FromArgb(255,0,0,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(64, Color.FromArgb(255,0,0,195)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(0,0,255,255)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,0,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(224, Color.FromArgb(255,255,255,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(240, Color.FromArgb(255,255,0,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,128,128))
                };
                return new ColorMap("BV Analyzer (bipolar)", thresholds);
            }
        }

        /// <summary>
        /// Alpha falls from 255 at 64 to 128 at 96 and 0 at 128, then climbs back through 128 at
        /// 160 to 255 at 192. Entry 128 is the stop colour (0, 20, 20, 20) itself, because a
        /// segment starts with its own stop.
        /// </summary>
        public static ColorMap IceAndFire
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,248,247,242)),
                    new Core.SerializableKeyValuePair<byte, Color>(32, Color.FromArgb(255,146,238,238)),
                    new Core.SerializableKeyValuePair<byte, Color>(64, Color.FromArgb(255,48,164,208)),
                    new Core.SerializableKeyValuePair<byte, Color>(96, Color.FromArgb(128,39,63,89)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(0,20,20,20)),
                    new Core.SerializableKeyValuePair<byte, Color>(160, Color.FromArgb(128,123,5,37)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,255,32,1)),
                    new Core.SerializableKeyValuePair<byte, Color>(224, Color.FromArgb(255,255,182,129)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,255,211))
                };
                return new ColorMap("Ice and Fire", thresholds);
            }
        }

        /// <summary>
        /// This reuses the lower stop colours of IceAndFire in reverse order at full alpha, rising
        /// from dark grey at 0 to pure white at 255.
        /// </summary>
        public static ColorMap Ice
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,20,20,20)),
                    new Core.SerializableKeyValuePair<byte, Color>(64, Color.FromArgb(255,39,63,89)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,48,164,208)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,146,238,238)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,255,255))
                };
                return new ColorMap("Ice", thresholds);
            }
        }

        /// <summary>
        /// This reuses the upper three stop colours of IceAndFire, and the opaque crimson at 64, at
        /// full alpha, starting from dark red at 0 instead of grey.
        /// </summary>
        public static ColorMap Fire
        {
            get
            {
                var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>
                {
                    new Core.SerializableKeyValuePair<byte, Color>(0, Color.FromArgb(255,40,0,0)),
                    new Core.SerializableKeyValuePair<byte, Color>(64, Color.FromArgb(255,123,5,37)),
                    new Core.SerializableKeyValuePair<byte, Color>(128, Color.FromArgb(255,255,32,1)),
                    new Core.SerializableKeyValuePair<byte, Color>(192, Color.FromArgb(255,255,182,129)),
                    new Core.SerializableKeyValuePair<byte, Color>(255, Color.FromArgb(255,255,255,211))
                };
                return new ColorMap("Fire", thresholds);
            }
        }
    }
}
