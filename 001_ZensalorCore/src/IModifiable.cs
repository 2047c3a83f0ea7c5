/*
 * Reports whether unsaved changes exist, with property-change notification.
 */
using System.ComponentModel;

namespace Zensalor.Core
{
    public interface IModifiable : INotifyPropertyChanged
    {
        bool UnsavedChangesExist { get; }
    }
}
