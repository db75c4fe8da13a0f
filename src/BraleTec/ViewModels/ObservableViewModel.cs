/*
 * Base for the view models. Set stores a changed value and raises PropertyChanged under the
 * calling property's name. Its result lets setters raise dependent names only on real changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BraleTec.ViewModels
{
    public abstract class ObservableViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            Raise(name);
            return true;
        }

        protected void Raise(params string[] names)
        {
            foreach (var name in names) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
