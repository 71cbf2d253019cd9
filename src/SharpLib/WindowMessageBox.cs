using System.Windows;

namespace SharpLib
{
    /// <summary>
    /// Окна сообщений приложения: ошибка, предупреждение, информация и вопрос Да/Нет.
    /// Владелец окна - Program.CurrentWindow, если он задан и доступен из вызывающего потока.
    /// </summary>
    public static class WindowMessageBox
    {
        private const string TITLE_ERROR = "Ошибка";
        private const string TITLE_WARNING = "Предупреждение";
        private const string TITLE_INFORMATION = "Информация";
        private const string TITLE_QUESTION = "Вопрос";

        // Ошибка
        public static MessageBoxResult ShowError(string text)
        {
            return Show(text, TITLE_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // Предупреждение
        public static MessageBoxResult ShowWarning(string text)
        {
            return Show(text, TITLE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // Информация
        public static MessageBoxResult ShowInformation(string text)
        {
            return Show(text, TITLE_INFORMATION, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // Вопрос, возвращает Yes или No (закрытие окна крестиком дает No)
        public static MessageBoxResult ShowQuestion(string text)
        {
            MessageBoxResult result = Show(text, TITLE_QUESTION, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return (result == MessageBoxResult.Yes) ? MessageBoxResult.Yes : MessageBoxResult.No;
        }

        private static MessageBoxResult Show(string text, string title, MessageBoxButton button, MessageBoxImage image)
        {
            // Окно-владелец берется только из его собственного потока и только показанное:
            // из рабочего потока или до показа главного окна сообщение выводится без владельца.
            Window owner = Program.CurrentWindow;
            if ((owner != null) && owner.CheckAccess() && owner.IsVisible)
            {
                return MessageBox.Show(owner, text, title, button, image);
            }
            return MessageBox.Show(text, title, button, image);
        }
    }
}
