/*
 * Common base for notifying models: Set forwards to Prism's SetProperty, and Destroy does nothing
 * unless overridden.
 */
using System.Runtime.CompilerServices;
using Prism.Mvvm;
using Prism.Navigation;

namespace PriviRel.Core.Mvvm
{
    public abstract class ViewModelBase : BindableBase, IDestructible
    {
        protected ViewModelBase()
        {
        }

        public virtual void Destroy()
        {
        }

        public virtual bool Set<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns true and raises PropertyChanged only when the value differs;
            // CallerMemberName fills in the calling property's name.
            return SetProperty(ref storage, value, propertyName);
        }

        /// <summary>
        /// 手动触发属性变化
        /// </summary>
        /// <param name="name"></param>
        public void RaiseProperty(string name)
        {
            RaisePropertyChanged(name);
        }
    }
}
