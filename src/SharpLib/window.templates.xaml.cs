/*
 * A WPF dialog that loads a stored template into a device model or saves the model as a template,
 * with the template chosen by name. The constructor builds the title from the operation and
 * template type, creates a MirevelTemplatesManager, and copies its template names into
 * TemplateNameColl. _model.TemplateName serves as the current selection shared by every handler.
 * OnTemplateListChanged copies the collection into the combo box and selects that name. The add
 * and delete buttons edit the list, and OK either saves the model or applies the found template,
 * then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SharpLib
{
    // Окно работы с шаблонами MIREVEL (sti, razdel)
    public partial class WindowTemplates : Window
    {
        /// <summary>
        /// Model being edited; its TemplateName field holds the currently chosen template name
        /// across all handlers.
        /// </summary>
        MirevelDeviceModel _model;
        TemplatesBaseOperation _templateOper;
        DeviceTreeItemTyp _templateTyp;
        MirevelTemplatesManager _templateManager;

        public ObservableCollection<string> TemplateNameColl { get; set; }
        /// <summary>
        /// Placeholder name, added to the list like a real name whenever the list would otherwise
        /// be empty.
        /// </summary>
        string TEMPLATE_NAME_EMPTY = "Шаблон без имени";

        public WindowTemplates(MirevelDeviceModel model, TemplatesBaseOperation templateOper, DeviceTreeItemTyp templateTyp)
        {
            TemplateNameColl = new ObservableCollection<string>();

            // Данные блока для изменения и операция
            this._model = model;
            this._templateOper = templateOper;
            this._templateTyp = templateTyp;

            InitializeComponent();

            // Позиционирование и размеры
            this.Owner = Program.CurrentWindow;
            this.ShowInTaskbar = false;

            // Заголовок
            string titleOper;
            // Title is the operation prefix plus the type suffix, e.g. Save with Razdel gives
            // "Сохранить шаблон раздела".
            if (_templateOper == TemplatesBaseOperation.Load)
            {
                titleOper = "Загрузить шаблон ";
            }
            else if (_templateOper == TemplatesBaseOperation.Save)
            {
                titleOper = "Сохранить шаблон ";
            }
            else
            {
                titleOper = "Неизвестная операция с шаблоном ";
            }

            // Тема заголовка
            if (_templateTyp == DeviceTreeItemTyp.Sti)
            {
                this.Title = titleOper + "терминала";
            }
            else if (_templateTyp == DeviceTreeItemTyp.Razdel)
            {
                this.Title = titleOper + "раздела";
            }
            else if (_templateTyp == DeviceTreeItemTyp.Rcd)
            {
                this.Title = titleOper + "ПКП";
            }
            else if (_templateTyp == DeviceTreeItemTyp.Module)
            {
                this.Title = titleOper + "модуля";
            }
            else
            {
                this.Title = titleOper + "не указан тип шаблона";
            }

            // Менеджер для управления шаблонами
            _templateManager = new MirevelTemplatesManager(model.Typ, _templateTyp);

            // Имена шаблонов
            foreach (var mod in _templateManager.Models)
            {
                TemplateNameColl.Add(mod.TemplateName);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The plus handler finishes by calling the OK handler, which in Load mode would search
            // for the newly typed name instead of saving it, so adding is disabled there.
            if (_templateOper == TemplatesBaseOperation.Load)
            {
                PART_buttonPlus.IsEnabled = false;
            }

            // With no stored templates the placeholder becomes the only entry and the current
            // name, so the combo box has something to select.
            if (TemplateNameColl.Count == 0)
            {
                TemplateNameColl.Add(TEMPLATE_NAME_EMPTY);
                _model.TemplateName = TEMPLATE_NAME_EMPTY;
            }

            OnTemplateListChanged();
        }

        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // tName is null if nothing is selected; in Save mode it is passed to the model
            // unchanged.
            var tName = PART_comboBoxTemplate.SelectedItem as string;
            if (_templateOper == TemplatesBaseOperation.Save)
            {
                _model.TemplateName = tName;
                _model.TemplateTyp = _templateTyp;
                _templateManager.Save(_model);
            }
            else
            {
                // If Search returns null a warning is shown; DialogResult is still set to true
                // below in both branches.
                var model = _templateManager.Search(tName);
                if (model != null)
                {
                    _model.ApplyTemplate(model, _templateTyp);
                }
                else
                {
                    WindowMessageBox.ShowWarning("'" + tName + "' не найден для " + MirevelDevices.GetDesc(_model.Typ)
                        + ", выполните сначала 'Сохранить шаблон'.");
                }
            }

            this.DialogResult = true;
        }

        void PART_comboBoxTemplate_SelectionChanged(
            object sender, SelectionChangedEventArgs e)
        {
            // The name is copied only when the combo's Text is non-empty and differs from the
            // selected item, e.g. Text "A" with selection "B" sets TemplateName to "B"; an empty
            // Text leaves it unchanged.
            var text = (sender as ComboBox).Text;
            var selStr = "";
            if ((sender as ComboBox).SelectedItem != null)
            {
                selStr = (sender as ComboBox).SelectedItem.ToString();

                if ((selStr != text) && (text != ""))
                {
                    int count = 0;
                    foreach (var item in TemplateNameColl)
                    {
                        if (selStr == item)
                        {
                            _model.TemplateName = item;
                            return;
                        }
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the combo items from TemplateNameColl. If the current name is not in the list
        /// it falls back to the first entry, e.g. list [A, B] with name "C" gives "A". With an
        /// empty list the name stays as it is.
        /// </summary>
        void OnTemplateListChanged()
        {
            PART_comboBoxTemplate.Items.Clear();

            bool found = false;

            foreach (var item in TemplateNameColl)
            {
                PART_comboBoxTemplate.Items.Add(item);
                if (item == _model.TemplateName)
                {
                    found = true;

                }
            }

            if (!found)
            {
                if (TemplateNameColl.Count > 0)
                {
                    _model.TemplateName = TemplateNameColl[0];
                }
            }

            // Assigning SelectedItem can raise SelectionChanged, which may write TemplateName
            // again.
            PART_comboBoxTemplate.SelectedItem = _model.TemplateName;
        }

        private void PART_buttonPlus_Click(object sender, RoutedEventArgs e)
        {
            WindowPromt wPromt = new WindowPromt("Введите имя шаблона", false, false);
            wPromt.Text = "";
            bool? qResult = wPromt.ShowDialog();
            if (qResult == true)
            {
                // Invalid file-name characters at the ends are trimmed; a name with such characters
                // inside is refused.
                string text = wPromt.Text.Trim(
                            System.IO.Path.GetInvalidFileNameChars());
                if (text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    WindowMessageBox.ShowError("Имя содержит недопустимые символы, добавление отменено");
                    return;
                }

                if (text.Length == 0)
                {
                    WindowMessageBox.ShowError("Имя не назначено, добавление отменено");
                    return;
                }

                // Names longer than 150 characters are cut to their first 150. The duplicate check
                // below runs after the cut, so a truncated name that matches an existing one is
                // refused.
                if (text.Length > 150)
                {
                    WindowMessageBox.ShowWarning("Длина имени превышает пороговое значение, укорочено до 150 символов");
                    text = text.Substring(0, 150);
                }

                // Comparison is exact and case-sensitive, so "A" and "a" count as different names.
                foreach (var tstr in TemplateNameColl)
                {
                    if (tstr == text)
                    {
                        WindowMessageBox.ShowError("Шаблон с указанным именем уже существует, сохранение отменено");
                        return;
                    }
                }

                // The new name becomes current and selected; the OK handler is then called with
                // null arguments, which it never reads, so the model is saved and the dialog
                // closes.
                TemplateNameColl.Add(text);
                _model.TemplateName = text;
                OnTemplateListChanged();

                PART_buttonOk_Click(null, null);
            }
        }

        private void PART_buttonMinus_Click(object sender, RoutedEventArgs e)
        {
            if (WindowMessageBox.ShowQuestion("Удалить шаблон '" + _model.TemplateName + "'?") == MessageBoxResult.Yes)
            {
                // Удаление
                _templateManager.Delete(_model.TemplateName);

                // Определение индекса прежнего шаблона
                int ind = TemplateNameColl.IndexOf(_model.TemplateName) - 1;

                // Удаление из коллекции
                TemplateNameColl.Remove(_model.TemplateName);

                // Определение нового шаблона
                _model.TemplateName = TEMPLATE_NAME_EMPTY;
                if (ind >= 0)
                {
                    _model.TemplateName = TemplateNameColl[ind];
                }

                // Deleting the last template leaves the placeholder as the single entry, as on
                // load.
                if (TemplateNameColl.Count == 0)
                {
                    TemplateNameColl.Add(TEMPLATE_NAME_EMPTY);
                    _model.TemplateName = TEMPLATE_NAME_EMPTY;
                }
                OnTemplateListChanged();
            }
        }
    }
}
