/*
 * Raises a plain DataChanged event, carrying no details, when data changes.
 */
using System;

namespace Zensalor.Core
{
    public interface INotifyDataChanged
    {
        event EventHandler DataChanged;
    }
}
