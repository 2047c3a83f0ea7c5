using Zensalor.Core;
using System.Windows;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Class that assists when controling the visibility of objects in the GUI.
    /// </summary>
    public class VisibilityHelper : ObservableObject
    {
        /// <summary>
        /// The lock makes sure threads that ask for the instance at the same time all get the same
        /// single object.
        /// </summary>
        private static readonly object padlock = new object();

        private static VisibilityHelper _instance;
        private bool _showAdvanced;

        private VisibilityHelper()
        {
        }

        /// <summary>
        /// Gets an instance of this class.
        /// </summary>
        public static VisibilityHelper Instance
        {
            get
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        // The constructor is private, so this is the only place an instance is
                        // created.
                        _instance = new VisibilityHelper();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Gets the advanced visibility.
        /// </summary>
        public Visibility AdvancedVisibility
            => _showAdvanced ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets or sets a value that determines whether elements labeled as advanced are hidden or visible.
        /// </summary>
        public bool ShowAdvanced
        {
            get => _showAdvanced;
            set
            {
                _showAdvanced = value;
                OnPropertyChanged(nameof(ShowAdvanced));
                // AdvancedVisibility is computed from ShowAdvanced, so both must be raised for
                // elements bound to either one to update.
                OnPropertyChanged(nameof(AdvancedVisibility));
            }
        }
    }
}
