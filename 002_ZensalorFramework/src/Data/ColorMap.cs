/*
 * Holds a named list of byte-keyed colour stops and turns it into a WPF BitmapPalette by blending
 * each channel linearly between neighbouring stops. The palette is built lazily on the first read
 * of Palette and cached until Thresholds is replaced, which discards it. A map travels as
 * comma-separated text through ConvertToString and FromString, or as XML through its threshold
 * list, and the palette itself is never stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zensalor.Framework.Data
{
    /// <summary>
    /// Change notifications go through the base class for Name, Thresholds and Palette; IsBipolar
    /// is a plain auto-property and raises none.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(Core.SerializableKeyValuePair<byte, Color>))]
    [System.Xml.Serialization.XmlInclude(typeof(Color))]
    public class ColorMap : Core.ObservableObject
    {
        /// <summary>
        /// Stops in list order; each key is the palette index at which that stop's colour begins.
        /// </summary>
        private List<Core.SerializableKeyValuePair<byte, Color>> _thresholds;
        /// <summary>
        /// Cached palette; null means the next Palette read must rebuild it from the stops.
        /// </summary>
        private BitmapPalette _palette;
        private string _name;

        public ColorMap(string name, List<Core.SerializableKeyValuePair<byte, Color>> thresholds)
        {
            // The caller's list is kept by reference, so later edits to it change this map but do
            // not clear a palette that is already built.
            _thresholds = thresholds;
            Name = name;
        }

        /// <summary>
        /// Leaves every field null, so Thresholds must be assigned before Palette, DeepCopy or
        /// ConvertToString is used.
        /// </summary>
        private ColorMap() { }

        public ColorMap DeepCopy()
        {
            // A new list of new pair objects, so editing the copy's stops leaves this map
            // untouched.
            var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>();
            foreach (var t in _thresholds)
            {
                var newColor = Color.FromArgb(t.Value.A, t.Value.R, t.Value.G, t.Value.B);
                thresholds.Add(new Core.SerializableKeyValuePair<byte, Color>(t.Key, newColor));
            }
            return new ColorMap(Name, thresholds);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsBipolar { get; set; }

        public List<Core.SerializableKeyValuePair<byte, Color>> Thresholds
        {
            get { return _thresholds; }
            set
            {
                _thresholds = value;
                // Dropping the cache makes the next Palette read rebuild from the new stops; no
                // Palette change is raised here.
                _palette = null;
                OnPropertyChanged("Thresholds");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public BitmapPalette Palette
        {
            get
            {
                if (_palette == null)
                {
                    _palette = CreatePalette();
                }
                return _palette;
            }
            private set
            {
                _palette = value;
                OnPropertyChanged("Palette");
            }
        }

        /// <summary>
        /// Returns a color map object based on its string representation.
        /// </summary>
        /// <exception cref="FormatException">Thrown if the string representation is invalid</exception>
        public static ColorMap FromString(string s)
        {
            // The expected layout is name, count, then a key and a colour for each stop, e.g.
            // "Gray,2,0,#FF000000,255,#FFFFFFFF" splits into six parts. The even-count check
            // rejects a layout with an unpaired field, and a count larger than the pairs present
            // runs past the array.
            var parts = s.Split(',');
            if (parts.Length % 2 != 0) throw new FormatException("String format is invalid");
            var name = parts[0];
            var thresholdsCount = Convert.ToInt32(parts[1]);
            var thresholds = new List<Core.SerializableKeyValuePair<byte, Color>>();
            int index = 2;
            for (int i = 0; i < thresholdsCount; i++)
            {
                var key = Convert.ToByte(parts[index++]);
                var value = (Color)ColorConverter.ConvertFromString(parts[index++]);
                thresholds.Add(new Core.SerializableKeyValuePair<byte, Color>(key, value));
            }
            return new ColorMap(name, thresholds);
        }

        public string ConvertToString()
        {
            var builder = new StringBuilder();
            builder.Append(Name);
            builder.Append(",");
            builder.Append("" + Thresholds.Count);
            builder.Append(",");
            for (int i = 0; i < Thresholds.Count; i++)
            {
                // Color.ToString writes the #AARRGGBB form, which FromString reads back through
                // ColorConverter.
                builder.Append(String.Format("{0},{1},", Thresholds[i].Key, Thresholds[i].Value.ToString()));
            }
            // Trim removes the comma left after the last pair; with no stops it removes the one
            // after the count, giving e.g. "Empty,0".
            return builder.ToString().Trim(',');
        }

        private BitmapPalette CreatePalette()
        {
            List<Color> colors = new List<Color>(256);

            // Each segment emits colours from its start key up to just before the next key, and a
            // segment whose keys are equal or descending emits only its start colour. With stops
            // 0, 128 and 255 this gives 128 + 127 entries, plus the final stop, for 256 in all.
            for (int i = 0; i < _thresholds.Count - 1; i++)
            {
                Color color1 = _thresholds[i].Value;
                Color color2 = _thresholds[i + 1].Value;
                int steps = _thresholds[i + 1].Key - _thresholds[i].Key;
                if (steps > 0)
                {
                    for (int j = 0; j < steps; j++)
                    {
                        // j stays below steps, so the factor never reaches 1 and the end colour of
                        // each segment comes only from the next segment or the final stop.
                        // Example: 0→128 from white to red at j = 64 gives factor 0.5, so G = 255
                        // − 255·0.5 = 127.5, which truncates to 127.
                        double factor = j / ((double)steps);
                        // Every channel, alpha included, is blended, and the byte cast truncates,
                        // so each value stays between the two stop values.
                        Color toAdd = new Color()
                        {
                            A = (byte)(color1.A + ((color2.A - color1.A) * factor)),
                            R = (byte)(color1.R + ((color2.R - color1.R) * factor)),
                            G = (byte)(color1.G + ((color2.G - color1.G) * factor)),
                            B = (byte)(color1.B + ((color2.B - color1.B) * factor))
                        };
                        colors.Add(toAdd);
                    }
                }
                else
                {
                    colors.Add(_thresholds[i].Value);
                }

            }
            // No segment reaches its own end, so the last stop is added once here; an empty list
            // throws at this index.
            colors.Add(_thresholds[_thresholds.Count - 1].Value);
            return new BitmapPalette(colors);
        }

    }
}
