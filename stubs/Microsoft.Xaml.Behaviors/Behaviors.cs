// Stand-in for Microsoft.Xaml.Behaviors (see the project file): a behavior is attached to one
// element through the attached collection Interaction.Behaviors and hooks its events in OnAttached.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "i")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A Freezable, so that bindings on a behavior's properties see the data context and the
    /// named elements of the element it is attached to.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        protected Behavior(Type associatedType)
        {
            AssociatedType = associatedType;
        }

        protected Type AssociatedType { get; }

        protected DependencyObject AssociatedObjectBase { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObjectBase)
            {
                return;
            }
            if (AssociatedObjectBase != null)
            {
                throw new InvalidOperationException("A behavior can be attached to one element only.");
            }
            if (dependencyObject != null && !AssociatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{GetType().Name} attaches to a {AssociatedType.Name}, not to a {dependencyObject.GetType().Name}.");
            }
            AssociatedObjectBase = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObjectBase == null)
            {
                return;
            }
            OnDetaching();
            AssociatedObjectBase = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected T AssociatedObject => (T)AssociatedObjectBase;
    }

    /// <summary>
    /// The behaviors of one element. Each behavior added is attached to that element at once, each
    /// one removed is detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
            ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (_, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (Behavior behavior in e.OldItems)
                    {
                        behavior.Detach();
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (Behavior behavior in e.NewItems)
                    {
                        behavior.Attach(_owner);
                    }
                }
            };
        }

        protected override Freezable CreateInstanceCore()
        {
            throw new NotSupportedException();
        }
    }

    public static class Interaction
    {
        // Registered under another name than "Behaviors", so that XAML goes through GetBehaviors,
        // which creates the collection on first use.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "BehaviorCollection", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
