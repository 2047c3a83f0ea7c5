/*
 * Base for drawable regions. Setting the colour or the name raises a property-change notification,
 * while the visibility flag raises none. Subclasses must produce their own deep copies.
 */
using Zensalor.Core.Drawing;

namespace Zensalor.Core.Analysis
{
    public abstract class RegionOfInterest : ObservableObject, IShape
    {
        #region Fields

        /// <summary>
        /// New regions start magenta until a colour is assigned.
        /// </summary>
        private Color _color = Color.Magenta;
        private string _name;

        #endregion

        #region Constructors

        protected RegionOfInterest()
        { }

        #endregion

        #region Properties

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        public bool IsVisible { get; set; } = true;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each subclass returns an independent copy of itself here.
        /// </summary>
        public abstract RegionOfInterest DeepCopy();

        #endregion
    }
}
