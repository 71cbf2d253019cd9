/*
 * Shows the device's voice-call phone numbers as four list rows grouped under two headings. The
 * constructor builds the four row view models once, for the index pairs (0,0), (0,1), (1,0) and
 * (1,1). Each time the Model dependency property changes, the property callback hands the new
 * value to SetModel. SetModel relabels those same objects, binds them to the model and regroups
 * the list by Category. Checking a row's CheckBox makes that row the current item of the list's
 * default collection view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SharpLib
{
    /// <summary>
    /// Логика взаимодействия для VoiceLinkControl.xaml
    /// </summary>
    public partial class VoiceLinkControl : UserControl
    {
        /// <summary>
        /// Registered with a change callback, so assigning Model from code or through a binding
        /// both reach SetModel.
        /// </summary>
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(VoiceLinkControl), new PropertyMetadata(new PropertyChangedCallback(OnModelPropertyChanged)));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Copy of the last value given to SetModel; may be null.
        /// </summary>
        MirevelDeviceModel _model;
        /// <summary>
        /// Fixed set of four rows, created once and reused for every model.
        /// </summary>
        private readonly ObservableCollection<VoiceLinkViewModel> _voiceLinkViewModelAll;
        /// <summary>
        /// Rows actually shown and used as the list's DataContext; empty while no model is set.
        /// </summary>
        private readonly ObservableCollection<VoiceLinkViewModel> _voiceLinkViewModelColl;

        public VoiceLinkControl()
        {
            _voiceLinkViewModelColl = new ObservableCollection<VoiceLinkViewModel>();

            _voiceLinkViewModelAll = new ObservableCollection<VoiceLinkViewModel>();
            _voiceLinkViewModelAll.Add(new VoiceLinkViewModel(0, 0));
            _voiceLinkViewModelAll.Add(new VoiceLinkViewModel(0, 1));
            _voiceLinkViewModelAll.Add(new VoiceLinkViewModel(1, 0));
            _voiceLinkViewModelAll.Add(new VoiceLinkViewModel(1, 1));

            this.InitializeComponent();
        }

        /// <summary>
        /// Static because WPF calls it for every instance; sender is the control whose Model
        /// changed.
        /// </summary>
        static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;

            (sender as VoiceLinkControl).SetModel(model);
        }

        void SetModel(MirevelDeviceModel model)
        {
            // Emptying the shown rows and detaching the DataContext first means a null model
            // leaves an empty list.
            _voiceLinkViewModelColl.Clear();
            PART_listViewVoiceLink.DataContext = null;

            _model = model;
            if (model != null)
            {
                // Наполнение списка для отображения.
                foreach (VoiceLinkViewModel viewModel in _voiceLinkViewModelAll)
                {
                    // Row labels depend on the device: for Mirag_DT_03, first index 0 becomes
                    // 'SIM-чип' and 1 becomes 'SIM-карта'; otherwise they become main and reserve
                    // network, replacing the label the row got in its constructor.
                    if(_model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        viewModel.Category = viewModel.FirstIndex == 0 ? "SIM-чип" : "SIM-карта";
                    }
                    else
                    {
                        viewModel.Category = viewModel.FirstIndex == 0 ? "Основная сеть" : "Резервная сеть";
                    }
                    _voiceLinkViewModelColl.Add(viewModel);

                    // Binds the row to the model and raises change notifications, so its number
                    // and flag refresh.
                    viewModel.ApplyViewModel(_model);
                } // foreach (...

                PART_listViewVoiceLink.DataContext = _voiceLinkViewModelColl;

                // Группирование по категории.
                ICollectionView dataView = CollectionViewSource.GetDefaultView(_voiceLinkViewModelColl);
                if (dataView != null)
                {
                    // Cleared before adding because the same default view is reused on each model
                    // change and would otherwise collect repeated groupings.
                    dataView.GroupDescriptions.Clear();
                    dataView.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
                } // if (...
            } // if (... model
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Выбор строки списка по изменённому CheckBox'у
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                // Tag is bound to the row's Index, its position in the list (0 to 3).
                int idx = (int)ExtensionObject.ToUInt32Ex(cb.Tag);

                ICollectionView dataView = CollectionViewSource.GetDefaultView(_voiceLinkViewModelColl);
                if (dataView != null)
                {
                    // Moving to -1 first makes the following move a real position change even when
                    // that row is already current.
                    dataView.MoveCurrentToPosition(-1);
                    if (idx >= _voiceLinkViewModelColl.Count) 
                    { 
                        // Clamps an out-of-range tag to the last row, or to 0 for an empty list;
                        // for example, tag 7 with four rows selects position 3.
                        idx = _voiceLinkViewModelColl.Count > 0 ? _voiceLinkViewModelColl.Count - 1 : 0;
                    }
                    dataView.MoveCurrentToPosition(idx);
                }
            }
        }
    }
}
