using System;
using System.ComponentModel;

/// <summary>
/// Data that tells its listeners which property changed, by name. The listeners are not saved
/// with the data.
/// </summary>
[Serializable]
public class ObservableInfo : INotifyPropertyChanged
{
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
