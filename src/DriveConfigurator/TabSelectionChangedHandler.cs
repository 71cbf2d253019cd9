namespace DriveConfigurator
{
    /// <summary>
    /// Смена вкладки рабочего пространства (TabsControl): заголовок, строка статуса и поле
    /// комментариев (UriCommentArea) уже обновлены
    /// </summary>
    public delegate void TabSelectionChangedHandler();
}
