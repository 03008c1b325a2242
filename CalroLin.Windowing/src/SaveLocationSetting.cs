/*
 * Shows the current save location in a read-only field inside a framed panel, with a button that
 * opens a folder picker. The path comes from SaveLocationManager.CurrentFolder when the panel
 * loads and after each successful change. Choosing a folder first tries
 * SaveLocationManager.SetSaveFolder without a backup. If the old default folder still holds files,
 * the user is asked, and the call is repeated with a backup. Any other failure appears in a
 * message box, and the shown path stays as it was.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;

namespace CalroLin.Windowing {
    public sealed class SaveLocationSetting : Border {
        /// <summary>
        /// Fully qualified, like the other controls here, because both the WPF and the Windows
        /// Forms namespaces are imported and both define TextBox, Button and MessageBox.
        /// </summary>
        private readonly System.Windows.Controls.TextBox pathTextBox;

        public SaveLocationSetting() {
            Height = 82;
            Margin = new Thickness(8, 4, 8, 4);
            Padding = new Thickness(10, 7, 10, 7);
            Background = new SolidColorBrush(Color.FromRgb(7, 16, 22));
            BorderBrush = new SolidColorBrush(Color.FromRgb(36, 57, 69));
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(8);
            SnapsToDevicePixels = true;

            // Two rows and three columns. The title spans all three columns in the top row. In the
            // bottom row the path box fills the first two columns, and the button gets the fixed
            // 94-unit column.
            Grid content = new Grid();
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(148) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(94) });

            TextBlock title = new TextBlock {
                Text = "Default Save Location",
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Color.FromRgb(244, 247, 250)),
                FontFamily = new System.Windows.Media.FontFamily(
                    "/SmartUSKit_View;component/Resources/Fonts/#Jost"),
                FontSize = 14,
                FontWeight = FontWeights.Medium
            };
            Grid.SetRow(title, 0);
            Grid.SetColumn(title, 0);
            Grid.SetColumnSpan(title, 3);
            content.Children.Add(title);

            pathTextBox = new System.Windows.Controls.TextBox {
                IsReadOnly = true,
                Height = 30,
                Margin = new Thickness(0, 2, 8, 0),
                Padding = new Thickness(8, 3, 8, 3),
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Color.FromRgb(2, 7, 10)),
                Foreground = new SolidColorBrush(Color.FromRgb(206, 222, 231)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(45, 83, 98)),
                BorderThickness = new Thickness(1),
                FontFamily = new System.Windows.Media.FontFamily(
                    "/SmartUSKit_View;component/Resources/Fonts/#Jost"),
                FontSize = 12
            };
            // Gives screen readers a name, since the read-only box has no visible label next to
            // it.
            AutomationProperties.SetName(pathTextBox, "Current default save location");
            Grid.SetRow(pathTextBox, 1);
            Grid.SetColumn(pathTextBox, 0);
            Grid.SetColumnSpan(pathTextBox, 2);
            content.Children.Add(pathTextBox);

            System.Windows.Controls.Button chooseButton = new System.Windows.Controls.Button {
                Content = "Choose Folder",
                Height = 30,
                Margin = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(8, 2, 8, 2),
                Background = new SolidColorBrush(Color.FromRgb(10, 130, 217)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(80, 225, 233)),
                BorderThickness = new Thickness(1),
                FontFamily = new System.Windows.Media.FontFamily(
                    "/SmartUSKit_View;component/Resources/Fonts/#Jost"),
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            AutomationProperties.SetName(chooseButton, "Choose default save location");
            chooseButton.Click += ChooseButton_Click;
            Grid.SetRow(chooseButton, 1);
            Grid.SetColumn(chooseButton, 2);
            content.Children.Add(chooseButton);

            Child = content;
            // The path is filled on Loaded, not in the constructor. Reading CurrentFolder can
            // create folders and rebuild the junction, so this waits until the control is actually
            // shown.
            Loaded += SaveLocationSetting_Loaded;
        }

        private void SaveLocationSetting_Loaded(object sender, RoutedEventArgs e) {
            RefreshPath();
        }

        private void ChooseButton_Click(object sender, RoutedEventArgs e) {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
                dialog.Description =
                    "Choose the default folder for CalroLin images and videos.";
                dialog.ShowNewFolderButton = true;

                // The picker starts at the current location only if that folder exists. Reading
                // CurrentFolder here can also create it or repair its junction.
                string current = SaveLocationManager.CurrentFolder;
                if (Directory.Exists(current)) {
                    dialog.SelectedPath = current;
                }

                // Cancel or closing the dialog leaves the setting unchanged.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                    return;
                }

                // Owns the message box by the window hosting this control, so it stays in front of
                // that window.
                void ShowCannotUse(Exception ex) {
                    System.Windows.MessageBox.Show(
                        Window.GetWindow(this),
                        "The selected folder cannot be used: " + ex.Message,
                        "CalroLin",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Exclamation);
                }

                // The first attempt never backs up existing data. The narrower
                // ExistingSaveDataException handler must come before the general one, because it
                // derives from IOException and a general handler listed first would catch it.
                try {
                    SaveLocationManager.SetSaveFolder(dialog.SelectedPath);
                    RefreshPath();
                } catch (ExistingSaveDataException) {
                    // Choosing No ends the change, and the old location stays active because the
                    // settings file is written only after the redirect succeeds.
                    MessageBoxResult result = System.Windows.MessageBox.Show(
                        Window.GetWindow(this),
                        "The current default folder contains files. CalroLin will " +
                        "preserve it as a timestamped backup before switching to " +
                        "the new location. Continue?",
                        "CalroLin",
                        System.Windows.MessageBoxButton.YesNo,
                        System.Windows.MessageBoxImage.Question);

                    if (result == System.Windows.MessageBoxResult.Yes) {
                        // Errors from this second attempt are not caught by the catch below,
                        // because they are raised inside a catch block. They are reported here
                        // instead.
                        try {
                            SaveLocationManager.SetSaveFolder(dialog.SelectedPath, true);
                            RefreshPath();
                        } catch (Exception ex) {
                            ShowCannotUse(ex);
                        }
                    }
                } catch (Exception ex) {
                    ShowCannotUse(ex);
                }
            }
        }

        /// <summary>
        /// Sets both the text and the tooltip, so a long path that is cut off in the box can still
        /// be read in full on hover.
        /// </summary>
        private void RefreshPath() {
            string path = SaveLocationManager.CurrentFolder;
            pathTextBox.Text = path;
            pathTextBox.ToolTip = path;
        }
    }
}
