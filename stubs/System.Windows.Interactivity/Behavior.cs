// Stand-in for the outside library System.Windows.Interactivity (Behavior<T>): attaches a
// behaviour to one object and tells the subclass when it is attached and detached.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behaviour attached to an object of type T.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>
        /// The object the behaviour is attached to; null while detached.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
