/*
 * Base of the model items: property-change notification.
 */
using System.ComponentModel;

namespace FAT.Application.Models
{
    public class DomainObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call reads the event once, so raising it with no subscribers
            // does nothing instead of throwing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
