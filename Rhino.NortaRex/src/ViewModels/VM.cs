/*
 * Base view model: a PropertyChanged event plus a helper that stores a backing field and raises
 * the notification so bindings refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rhino.NortaRex.ViewModels
{
    public class VM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string p)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
        }

        //统一所有VM的值修改时的语句
        public void RaiseAndSetIfChanged<T>(ref T a, T v, [CallerMemberName]string propertyName = null/*获得调用者名称*/)
        {
            // Assigns and notifies even when v equals the old value.
            a = v;
            if (propertyName != null)
            {
                RaisePropertyChanged(propertyName);
            }
        }
    }
}
