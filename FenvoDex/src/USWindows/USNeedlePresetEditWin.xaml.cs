/*
 * Lets the user list, add, edit and delete needle preset items held in the collection from
 * NeedleParamsSetDataItemFactory. The constructor hosts two pages in overlay frames. A row's edit
 * button shows the edit page, whose save and cancel callbacks just hide it. The add button shows
 * the add page, whose add callback appends the item, scrolls to it and saves through the factory.
 * Deletion saves only after a confirmed, successful removal. The window is its own DataContext and
 * raises PropertyChanged for its bindable properties.
 */
using AsyncCommandWpfApp.CustomNeedleSelectComboboxResource;
using FenvoDex.Factories;
using FenvoDex.USPages.Magnetism;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FenvoDex.USWindows
{
    public partial class USNeedlePresetEditWin : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        private void OnPropertyChanged( [CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName));

        }

        ObservableCollection<NeedleParamsSetDataItem> needleParamsSetDataItemList;

        /// <summary>
        /// The setter uses static Equals, which handles null, and notifies only when a different
        /// collection is assigned.
        /// </summary>
        private ObservableCollection<NeedleParamsSetDataItem> NeedleParamsSetDataItemList
        {
            get { return needleParamsSetDataItemList; }
            set
            {
                if (Equals(needleParamsSetDataItemList, value))
                    return;

                needleParamsSetDataItemList = value;

                this.OnPropertyChanged( "NeedleParamsSetDataItemList");
            }
        }

        NeedleParamsSetDataItemFactory NeedleParamsSetDataItemFactory => NeedleParamsSetDataItemFactory.GetInstance();


        private NeedleParamsEditPage needleParamsEditPage;

        private NeedleParamsEditPage NeedleParamsEditPage
        {
            get { return needleParamsEditPage; }
            set
            {
                if (Equals(needleParamsEditPage, value))
                    return;

                needleParamsEditPage = value;

                this.OnPropertyChanged( "NeedleParamsEditPage");
            }
        }


        private NeedleParamsAddPage needleParamsAddPage;

        private NeedleParamsAddPage NeedleParamsAddPage
        {
            get { return needleParamsAddPage; }
            set
            {
                if (Equals(needleParamsAddPage, value))
                    return;

                needleParamsAddPage = value;

                this.OnPropertyChanged( "NeedleParamsAddPage");
            }
        }



        Random Random;

        public USNeedlePresetEditWin()
        {
            Random = new Random();

            // Must run first: it creates the named XAML elements (PresetEditFrame, PresetAddFrame,
            // needleList) used below, which are null until then.
            InitializeComponent();

            Icon = AppInfo.ApplicationIcon;


            // Adds and deletes below go into this factory collection and are followed by
            // SaveNeedleSettingParams.
            NeedleParamsSetDataItemList = NeedleParamsSetDataItemFactory.NeedleParamsDataForSetList;

            NeedleParamsEditPage = new NeedleParamsEditPage();


            // Confirming an edit only hides the frame; the window itself calls no save here.
            NeedleParamsEditPage.SaveAction = () =>
            {
                PresetEditFrame.Visibility = Visibility.Hidden;

            };

            NeedleParamsEditPage.CancelAction = () =>
            {
                PresetEditFrame.Visibility = Visibility.Hidden;

            };

            PresetEditFrame.Content = NeedleParamsEditPage;


            NeedleParamsAddPage = new NeedleParamsAddPage();


            // The item is added before ScrollIntoView, since the list can only scroll to an item
            // already in its ItemsSource; then the settings are saved and the add frame is hidden.
            NeedleParamsAddPage.AddItemAction = (NeedleParamsSetDataItem newitem) => 
            {
                NeedleParamsSetDataItemList.Add( newitem);
                needleList.ScrollIntoView( newitem);
                NeedleParamsSetDataItemFactory.GetInstance().SaveNeedleSettingParams();

                PresetAddFrame.Visibility = Visibility.Hidden;
            };

            NeedleParamsAddPage.CancelAction = () =>
            { 
                PresetAddFrame.Visibility = Visibility.Hidden;
            };

            PresetAddFrame.Content = NeedleParamsAddPage;

            // The same ObservableCollection feeds the list, so Add and Remove on it update the
            // rows.
            needleList.ItemsSource = NeedleParamsSetDataItemList;

            DataContext = this;
        }


        int _selectedExamIndex;

        public int SelectedExamIndex
        {
            get { return _selectedExamIndex; }
            set
            {
                if (_selectedExamIndex == value) return;

                _selectedExamIndex = value;

                OnPropertyChanged(nameof(SelectedExamIndex));
            }
        }
        object _selectedNeedleParamIndex;
        /// <summary>
        /// Typed as object and compared with static Equals, so two equal boxed values, such as two
        /// boxed 3s, raise no notification.
        /// </summary>
        public object SelectedNeedleParamIndex
        {
            get { return _selectedNeedleParamIndex; }
            set
            {
                if (Equals(_selectedNeedleParamIndex, value)) return;

                _selectedNeedleParamIndex = value;

                OnPropertyChanged(nameof(SelectedNeedleParamIndex));
            }
        }

        /// <summary>
        /// Rows carry their item in the button's Tag; other senders or Tags are ignored. The item
        /// goes to the edit page before the frame is shown, so the page opens on it.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if ( button.Tag is NeedleParamsSetDataItem  item)
                {
                    NeedleParamsEditPage.SelectedNeedleParamsSetDataItem = item;
                    PresetEditFrame.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Anything but OK in the dialog returns unchanged. Save runs only if Remove returns true,
        /// so an item already gone from the list triggers no save.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (button.Tag is NeedleParamsSetDataItem item)
                {
                    if( MessageBox.Show(this, "是否删除？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                    {
                        return;
                    }

                    if( NeedleParamsSetDataItemList.Remove( item))
                    {
                         NeedleParamsSetDataItemFactory.GetInstance().SaveNeedleSettingParams();
                    }
                }
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void Button_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            PresetEditFrame.Visibility = Visibility.Hidden;
        }

        private void AddItemButton_Click(object sender, RoutedEventArgs e)
        {
            
            var n = Random.Next(0, 200);


            // Only reveals the add page; the item arrives later through AddItemAction.
            PresetAddFrame.Visibility = Visibility.Visible;
        }
    }
}
