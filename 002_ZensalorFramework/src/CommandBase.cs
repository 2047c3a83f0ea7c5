using Zensalor.Core;
using System;

namespace Zensalor.Framework
{
    /// <summary>
    /// Command
    /// </summary>
    public abstract class CommandBase : ObservableObject, IDisposable
    {
        /// <summary>
        /// Executes this command with the specified parameter.
        /// </summary>
        public abstract void Execute(object parameter = null);

        /// <summary>
        /// Undos the executed command.
        /// </summary>
        public abstract void Undo();

        /// <summary>
        /// Gets the name of this command.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the long name of this command.
        /// </summary>
        public virtual string LongName { get { return Name; } }

        /// <summary>
        /// Disposes the resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            // Subclasses put their cleanup in OnDispose; Dispose itself has no guard against being
            // called twice.
            OnDispose();
        }

        /// <summary>
        /// Occurs when dispose is about to be called on this instance.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}
