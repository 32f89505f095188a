// Stand-in for Microsoft.Xaml.Behaviors: event triggers in XAML that invoke a command.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        /// <summary>
        /// Registered under another name so that XAML fills the collection through GetTriggers.
        /// </summary>
        private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(ShadowTriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(ShadowTriggersProperty, triggers);
            }
            return triggers;
        }
    }

    /// <summary>
    /// A Freezable collection set on the element, so that the bindings of its triggers and actions find the element's tree.
    /// </summary>
    public class TriggerCollection : FreezableCollection<EventTrigger>
    {
        private readonly DependencyObject associatedObject;

        private TriggerCollection()
        {
        }

        internal TriggerCollection(DependencyObject obj)
        {
            associatedObject = obj;
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                // Triggers are attached when they are added and are not detached when removed,
                // unlike the library, which detaches removed triggers.
                foreach (EventTrigger trigger in e.NewItems ?? Array.Empty<EventTrigger>())
                {
                    trigger.Attach(associatedObject);
                }
            };
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    [ContentProperty("Actions")]
    public class EventTrigger : Freezable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), new PropertyMetadata(null));

        public EventTrigger()
        {
            SetValue(ActionsPropertyKey, new FreezableCollection<InvokeCommandAction>());
        }

        /// <summary>
        /// EventName is a plain property here, so unlike the library's dependency property it
        /// cannot be bound. It has no default, while the library defaults to Loaded.
        /// </summary>
        public string EventName { get; set; }

        public FreezableCollection<InvokeCommandAction> Actions
        {
            get { return (FreezableCollection<InvokeCommandAction>)GetValue(ActionsPropertyKey.DependencyProperty); }
        }

        internal void Attach(DependencyObject obj)
        {
            // Only the element that owns the collection is listened to, since the library's
            // SourceObject and SourceName are not supported. A null or unknown event name makes
            // this throw.
            var eventInfo = obj.GetType().GetEvent(EventName);
            var handler = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            eventInfo.AddEventHandler(obj, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
            {
                action.Invoke();
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    public class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// The command always gets CommandParameter. The library's PassEventArgsToCommand and
        /// CommandName are not supported, so event arguments never reach the command.
        /// </summary>
        internal void Invoke()
        {
            var command = Command;
            var parameter = CommandParameter;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
