/*
 * Edits a list of Key/Content entries stored as a JSON array. The path-taking constructor parses a
 * load file into ObsOrTipsItemList, which is bound as the list box source. The user then adds,
 * deletes, reorders by drag and drop, or appends entries from a default file. Saving serializes
 * the collection to the save path, raises OnSaveChangesEvent and closes. Every addition passes
 * through AddItemForObsOrTipsItemList, which caps the list size, and deletions find entries by
 * matching a control's Tag against Key, so keys serve as item identifiers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartUSControls.USControls;
using FenvoDex.Model;
using FenvoDex.USTools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// Bindable entry whose setters return early when the new value is ordinally equal to the old
    /// one, so null to null is silent but a case-only edit such as "a" to "A" still notifies.
    /// </summary>
    public class ObsOrTipsItem : INotifyPropertyChanged
    {
        private string key;
        public string Key
        {
            get { return key; }
            set
            {
                if (string.Equals(key, value, StringComparison.Ordinal))
                {
                    return;
                }
                key = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Key)));
            }
        }

        private string content;
        public string Content
        {
            get { return content; }
            set
            {
                if (string.Equals(content, value, StringComparison.Ordinal))
                {
                    return;
                }
                content = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Content)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Content)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// ObsTipsEditWin.xaml 的交互逻辑
    /// </summary>
    public partial class ObsTipsEditWin : Window
    {
        /// <summary>
        /// Load and save paths are kept apart, so edits can be written to a different file than the
        /// one read; the default path is read only by the Add Default button.
        /// </summary>
        private string loadFilefullname = "";
        private string saveFilefullname = "";
        private string defaultFilefullname = "";
        /// <summary>
        /// Holds the array most recently parsed by LoadJsonFile or BtnAddDefault_Click; entries are
        /// copied out of it into ObsOrTipsItemList.
        /// </summary>
        private JArray ObsOrTipsJson = new JArray();
        public ObservableCollection<ObsOrTipsItem> ObsOrTipsItemList = new ObservableCollection<ObsOrTipsItem>();

        /// <summary>
        /// This constructor loads nothing and never assigns ItemsSource.
        /// </summary>
        public ObsTipsEditWin()
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
        }

        /// <summary>
        /// Relies on the sender being an Image whose parent Grid sits in the ListBoxItem template,
        /// climbing from the Grid to its ContentPresenter and then to the item itself.
        /// </summary>
        private void MoveHandle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = ((sender as Image).Parent as Grid);
            ContentPresenter contentPresenter = grid.TemplatedParent as ContentPresenter;
            DependencyObject item = contentPresenter.TemplatedParent;
            object firstItem = ObsOrTipsListBox.Items[0];
            ListBoxItem lbi = item as ListBoxItem;
            if (lbi != null)
            {
                Point p = e.GetPosition(lbi);
                // Only a press within 100 units of the item's left edge starts a drag; presses
                // farther right fall through to normal list handling.
                if (p.X > 100)
                {
                    e.Handled = false;
                    return;
                }
                else
                {
                    // The item's DataContext is the drag payload that ListBoxItem_Drop reads back
                    // as ObsOrTipsItem; DoDragDrop returns only when the drag ends, so the item is
                    // selected after any reordering.
                    DragDrop.DoDragDrop(lbi, lbi.DataContext, DragDropEffects.Move);

                    lbi.IsSelected = true;
                    e.Handled = false;
                }
            }
            e.Handled = false;
        }

        private void ListBoxItem_Drop(object sender, DragEventArgs e)
        {
            ObsOrTipsItem inserteditem = e.Data.GetData(typeof(ObsOrTipsItem)) as ObsOrTipsItem;

            ObsOrTipsItem targetItem = (sender as ListBoxItem).DataContext as ObsOrTipsItem;
            int _targetIndex = ObsOrTipsListBox.Items.IndexOf(targetItem);
            int _sourceIndex = ObsOrTipsListBox.Items.IndexOf(inserteditem);
            // Dragging forward places the item after the target: in A,B,C,D dragging A (0) onto C
            // (2) inserts at 3 giving A,B,C,A,D, then removing index 0 gives B,C,A,D; the removal
            // index is unaffected because the insert lies past it.
            if (_sourceIndex < _targetIndex)
            {
                this.ObsOrTipsItemList.Insert(_targetIndex + 1, inserteditem);
                this.ObsOrTipsItemList.RemoveAt(_sourceIndex);
            }
            else
            {
                // Dragging backward places the item before the target, and the insert shifts the
                // source one place right: dragging D (3) onto B (1) gives A,D,B,C,D, then removing
                // index 4 gives A,D,B,C; dropping an item on itself inserts and removes the same
                // item, leaving the list unchanged.
                int removeIndex = _sourceIndex + 1;
                if (this.ObsOrTipsItemList.Count + 1 > removeIndex)
                {
                    this.ObsOrTipsItemList.Insert(_targetIndex, inserteditem);
                    this.ObsOrTipsItemList.RemoveAt(removeIndex);
                }
            }
        }

        /// <summary>
        /// Loading runs before ItemsSource is assigned, so the list box binds to an already-filled
        /// collection; the load path is only read, and saves go to saveFilepath.
        /// </summary>
        public ObsTipsEditWin(string defaultfilepath, string loadfilepath, string saveFilepath)
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
            defaultFilefullname = defaultfilepath;
            saveFilefullname = saveFilepath;
            LoadJsonFile(loadfilepath);
            ObsOrTipsListBox.ItemsSource = ObsOrTipsItemList;
        }

        public delegate void SaveChangesDelegate();

        public event SaveChangesDelegate OnSaveChangesEvent;

        private void LoadJsonFile(string jsonFilePath)
        {
            loadFilefullname = jsonFilePath;
            StringBuilder jsondata = new StringBuilder();
            // A missing file leaves the list empty instead of failing.
            if (File.Exists(loadFilefullname))
            {
                {
                    using (FileStream fs = new FileStream(jsonFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            string line;
                            // Lines are joined without separators before parsing;
                            // FileShare.ReadWrite lets the read succeed while another handle has
                            // the file open for writing.
                            while ((line = sr.ReadLine()) != null)
                            {
                                jsondata.Append(line);
                            }
                        }
                    }
                }
                ObsOrTipsJson = JArray.Parse(jsondata.ToString());

                if (ObsOrTipsJson != null)
                {
                    // Each array element is cast to JObject, so a non-object element throws;
                    // objects lacking either Key or Content are skipped.
                    foreach (JObject item in ObsOrTipsJson)
                    {
                        if (item.ContainsKey("Content") && item.ContainsKey("Key"))
                        {
                            string key = item["Key"].ToString();
                            string content = item["Content"].ToString();
                            AddItemForObsOrTipsItemList(new ObsOrTipsItem { Key = key, Content = content });
                        }
                    }
                }
            }
        }

        void Button_Close(object sender, RoutedEventArgs e)
        {
            // The window closes only after the HideWindow animation completes; if that resource is
            // not a Storyboard, the button does nothing.
            Storyboard board = this.Resources["HideWindow"] as Storyboard;
            if (board != null)
            {
                board.Completed += (object s, EventArgs args) => { this.Close(); };
                board.Begin(this);
            }
        }

        private void Thiswindow_Loaded(object sender, RoutedEventArgs e)
        {
            btnAddDefault.Content = Properties.Resources.AddDefault;
            CaseInfoLabel.Content = Properties.Resources.Edit;
            btnClose.Content = Properties.Resources.Close;
            btnAdd.Content = Properties.Resources.Create;
            btnSave.Content = Properties.Resources.Save;
        }

        private void Thiswindow_Closed(object sender, EventArgs e)
        {
        }

        private void RefreshDicomFiles()
        {
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshDicomFiles();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image image_button = sender as Image;
            // Removes the first entry whose Key equals the image's Tag; First throws when nothing
            // matches, and with duplicate keys only the earliest match goes.
            ObsOrTipsItem temp = ObsOrTipsItemList.First(delegate (ObsOrTipsItem t) { return t.Key == image_button.Tag.ToString(); });
            ObsOrTipsItemList.Remove(temp);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            JsonSerializer serializer = new JsonSerializer();
            StringWriter sw = new StringWriter();
            // Writes each entry's public Key and Content properties as an array of objects, the
            // same shape LoadJsonFile and the default loader read back.
            serializer.Serialize(new JsonTextWriter(sw), ObsOrTipsItemList);
            var result = sw.GetStringBuilder().ToString();
            JsonFileHelper.WriteNewFile(saveFilefullname, result, true);
            // The event is invoked without a null check, so a handler must be attached before the
            // user saves.
            OnSaveChangesEvent();
            Close();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A new GUID key keeps this entry distinct for the Tag-based delete handlers.
            AddItemForObsOrTipsItemList(new ObsOrTipsItem { Key = Guid.NewGuid().ToString(), Content = "" });
            // When the size cap refused the new entry, this scrolls to the existing last entry
            // instead.
            ObsOrTipsListBox.ScrollIntoView(ObsOrTipsItemList.Last());
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Button image_button = sender as Button;
            // Same Tag-to-Key removal as Image_MouseDown, triggered by a Button click.
            ObsOrTipsItem temp = ObsOrTipsItemList.First(delegate (ObsOrTipsItem t) { return t.Key == image_button.Tag.ToString(); });
            ObsOrTipsItemList.Remove(temp);
        }

        /// <summary>
        /// Runs the same removal on the preview mouse press, ahead of the Click handler.
        /// </summary>
        private void DeleteButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Button image_button = sender as Button;
            ObsOrTipsItem temp = ObsOrTipsItemList.First(delegate (ObsOrTipsItem t) { return t.Key == image_button.Tag.ToString(); });
            ObsOrTipsItemList.Remove(temp);
        }

        private void AddItemForObsOrTipsItemList(ObsOrTipsItem item)
        {
            // The check is Count > 30, so adding still succeeds at 30 entries and the list can
            // reach 31; from 31 on, every further entry is silently dropped.
            if (ObsOrTipsItemList != null && ObsOrTipsItemList.Count > 30)
            {
                return;
            }
            ObsOrTipsItemList.Add(item);
        }

        /// <summary>
        /// Appends the default file's entries after the current ones rather than replacing them,
        /// subject to the same size cap and skipping rules as loading.
        /// </summary>
        private void BtnAddDefault_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder jsondata = new StringBuilder();
            if (File.Exists(defaultFilefullname))
            {
                {
                    using (FileStream fs = new FileStream(defaultFilefullname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                jsondata.Append(line);
                            }
                        }
                    }
                }
                ObsOrTipsJson = JArray.Parse(jsondata.ToString());

                if (ObsOrTipsJson != null)
                {
                    foreach (JObject item in ObsOrTipsJson)
                    {
                        if (item.ContainsKey("Content") && item.ContainsKey("Key"))
                        {
                            string key = item["Key"].ToString();
                            string content = item["Content"].ToString();
                            AddItemForObsOrTipsItemList(new ObsOrTipsItem { Key = key, Content = content });
                        }
                    }
                }
            }
        }
    }
}
