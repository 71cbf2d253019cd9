using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Базовый класс моделей просмотра: уведомление привязок об изменении свойства
    /// </summary>
    public class ModuleNotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
