/*
 * Base class that raises PropertyChanged by property name, so WPF bindings on derived view models
 * refresh.
 */
using System;
using System.ComponentModel;

namespace CausticsGeneratorGUI.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
