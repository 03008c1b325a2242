/*
 * Shows an exam report as a single-page FixedDocument in documentViewer1 and keeps its fields and
 * four image slots in step with the USExamination singleton. The constructor sizes ContentGrid to
 * A4 proportions and moves it out of maingrid onto a FixedPage, so the report controls stay live
 * inside the viewer. On load, LoadReportInfo fills patient and exam fields, and ReloadReportImages
 * puts stored images back into slots TL, TR, BL and BR. Double-clicking a thumbnail fills the
 * first empty slot, and deleting an image shifts later images forward. After each change,
 * UpdateReportImages rewrites ReportImages in slot order, while typed text is saved when its box
 * loses focus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using FenvoDex.Converters;
using FenvoDex.Model;
using FenvoDex.USWindows;
using USModels;
using Visibility = System.Windows.Visibility;

namespace FenvoDex.USMainPages
{
    public partial class ReportDocPage : Page
    {
        #region 自动报告
        private StackPanel stackPanel = new StackPanel();
        PageContent pageContent = new PageContent();
        PageContent pageContent1 = new PageContent();
        FixedPage fixedPage = new FixedPage();        
        FixedPage fixedPage1 = new FixedPage();
        FixedDocument doc = new FixedDocument();
        FixedDocument doc1 = new FixedDocument();
        /// <summary>
        /// Page size in device-independent units, computed once in the constructor from the viewer
        /// width.
        /// </summary>
        double width, height;
        /// <summary>
        /// Vertical offset for timestamp labels added by AddControlBtn_Click; it starts at 10 and
        /// grows by 30 per click.
        /// </summary>
        int margintop = 10;
        #endregion

        public ReportDocPage()
        {
            InitializeComponent();

            _PatientNamelbl.Content = FenvoDex.Properties.Resources.Name;
            _PatientGenderlbl.Content = FenvoDex.Properties.Resources.Sex;
            _PatientAgelbl.Content = FenvoDex.Properties.Resources.Age;
            _PatientNOlbl.Content = FenvoDex.Properties.Resources.ID;
            _PatientIDNOlbl.Content = FenvoDex.Properties.Resources.IDNO + "：";

            _Obslbl.Content = FenvoDex.Properties.Resources.ReportObs + "：";
            _Tipslbl.Content = FenvoDex.Properties.Resources.ReportTips + "：";
            _Physicianlbl.Content = FenvoDex.Properties.Resources.Physician + "：";
            _Doctorlbl.Content = FenvoDex.Properties.Resources.Doctor + "：";
            _Datelbl.Content = FenvoDex.Properties.Resources.ExaminationDate + "：";
            Disclaimerlbl.Content = FenvoDex.Properties.Resources.Disclaimer;

            SetreportButton.Content = FenvoDex.Properties.Resources.Settings;
            PrintButton.Content = FenvoDex.Properties.Resources.Print;

            // This relies on documentViewer1 having an explicit Width, because an unset Width is
            // NaN and both sizes would then be NaN. For a 640-wide viewer, width is 600 and height
            // is 600*297/210 ≈ 848.57, the A4 portrait ratio.
            width = documentViewer1.Width - 40;
            height = width * 297 / 210;
            ContentGrid.Width = width;
            ContentGrid.Height = height;

            try
            {
                Size pageSize = new Size(width, height);

                doc.DocumentPaginator.PageSize = pageSize;

                fixedPage1.Children.Add(stackPanel);

                // A UIElement can have only one parent, so ContentGrid must leave maingrid before
                // FixedPage can take it; adding it while still attached throws
                // InvalidOperationException.
                maingrid.Children.Remove(ContentGrid);
                fixedPage.Children.Add(ContentGrid);

                pageContent.Child = fixedPage;
                pageContent1.Child = fixedPage1;

                // Only pageContent goes into doc, so the viewer shows one page whose labels and
                // images are the same controls that the later handlers update.
                doc.Pages.Add(pageContent);
                documentViewer1.Document = doc;

            }
            catch (Exception ex)
            {
                // A failure while building the document is shown with its full text instead of
                // propagating, so the page still finishes constructing.
                MessageBox.Show(ex.ToString());
            }


        }

        /// <summary>
        /// Snapshots content into a 96 DPI bitmap sized from its current RenderSize, so content
        /// must already be laid out; pageWidth and pageHeight set the single page's size.
        /// </summary>
        public static FixedDocument CreateFixedDocument(double pageWidth, double pageHeight,
                                        UIElement content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            if (pageWidth <= 0 || pageHeight <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Convert.ToInt32 rounds to the nearest even integer, so a render width of 300.5 gives
            // 300 pixels and 301.5 gives 302.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(Convert.ToInt32(content.RenderSize.Width),
                                                               Convert.ToInt32(content.RenderSize.Height), 96, 96,
                                                               PixelFormats.Pbgra32);
            bitmap.Render(content);
            FixedDocument doc = new FixedDocument();
            Size pageSize = new Size(pageWidth, pageHeight);
            doc.DocumentPaginator.PageSize = pageSize;
            FixedPage page = new FixedPage();
            page.Width = pageWidth;
            page.Height = pageHeight;
            Image image = new Image();
            image.Height = pageHeight;
            image.Width = pageWidth;
            // Uniform keeps the bitmap's aspect ratio inside the page box, and
            // StretchDirection.Both lets it shrink or grow to fit.
            image.Stretch = Stretch.Uniform;
            image.StretchDirection = StretchDirection.Both;
            image.Source = bitmap;

            Image image1 = new Image();
            BitmapSource bitmapSource = USImageConverter.GetBitmapSource(AppDomain.CurrentDomain.BaseDirectory + "cav.png");
            image1.Height = bitmapSource.Height;
            image1.Width = bitmapSource.Width;
            image1.Stretch = Stretch.Uniform;
            image1.StretchDirection = StretchDirection.Both;
            image1.Source = bitmapSource;

            
            PageContent pageContent = new PageContent();
            pageContent.Child = page;
            
            // The returned document has exactly one page at the requested size.
            doc.Pages.Add(pageContent);  
            return doc;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Thumbnails come from the saved ultrasound images. Report fields load before images
            // are restored, and both read the same USExamination instance.
            lstCategories.ItemsSource = PatientReport.GetInstance().UltrasoundSavedImages;
            LoadReportInfo();
            ReloadReportImages();
        }

        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            // The paginator of the document shown in the viewer is printed under the job name
            // "dv". The dialog is not shown, so its default print queue is used.
            printDialog.PrintDocument(documentViewer1.Document.DocumentPaginator, "dv");
        }

        private void AddControlBtn_Click(object sender, RoutedEventArgs e)
        {
            Image image1 = new Image();
            BitmapSource bitmapSource = USImageConverter.GetBitmapSource(AppDomain.CurrentDomain.BaseDirectory + "cav.png");
            image1.Height = bitmapSource.Height;
            image1.Width = bitmapSource.Width;
            image1.Stretch = Stretch.Uniform;
            image1.StretchDirection = StretchDirection.Both;
            image1.Source = bitmapSource;
            string nowtime = DateTime.Now.ToString();
            // Each click adds one timestamp label to fixedPage1 at the current offset and one to
            // the visible fixedPage 30 units lower. On the first click they sit at 10 and 40; on
            // the second, at 40 and 70.
            Label dg = new Label { Content = nowtime, Margin = new Thickness(00, margintop, 0, 0) };
            fixedPage1.Children.Add(dg);
            margintop += 30;
            Label dg1 = new Label
                            {
                                Content = nowtime,
                                Margin = new Thickness(0, margintop, 0, 0),
                            };
            fixedPage.Children.Add(dg1);
        }

        private void LoadBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The sender's Content must be an Image whose Source is a BitmapSource, or the casts
        /// throw. The image fills the first empty slot in TL, TR, BL, BR order. If all four are
        /// full, it is dropped, but ReportImages is still rebuilt.
        /// </summary>
        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var img = (Image)((Button)sender).Content;
            var bitmapImage = (BitmapSource) img.Source;
            if (ImageTL.Source == null)
            {
                ImageTL.Source = bitmapImage;
            }
            else if (ImageTR.Source == null)
            {
                ImageTR.Source = bitmapImage;
            }
            else if (ImageBL.Source == null)
            {
                ImageBL.Source = bitmapImage;
            }
            else if (ImageBR.Source == null)
            {
                ImageBR.Source = bitmapImage;
            }
            UpdateReportImages();
        }

        private void cmdView_Clicked(object sender, RoutedEventArgs e)
        {

        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void Setreportbtn_Click(object sender, RoutedEventArgs e)
        {
            ReportSettingWin dlg = new ReportSettingWin();
            dlg.ShowDialog();
            // ShowDialog blocks until the settings window closes, so the hospital name is re-read
            // only after any edit there.
            HospitalNamelbl.Content = USExamination.GetInstance().report.organization;
        }

        private void Savereportbtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void LoadReportInfo()
        {
            PatientNamelbl.Content = USExamination.GetInstance().patient.name;
            // Gender code 0 shows Female, 1 shows Male, and any other value shows Other.
            if (USExamination.GetInstance().patient.gender == 0)
            {
                PatientGenderlbl.Content = FenvoDex.Properties.Resources.Female;
            }
            else if (USExamination.GetInstance().patient.gender == 1)
            {
                PatientGenderlbl.Content = FenvoDex.Properties.Resources.Male;
            }
            else
            {
                PatientGenderlbl.Content = FenvoDex.Properties.Resources.Other;
            }

            PatientAgelbl.Content = USExamination.GetInstance().patient.age;
            PatientNOlbl.Content = USExamination.GetInstance().examinationID;
            PatientIDNOlbl.Content = USExamination.GetInstance().patient.idNO;
            PatientNamelbl.Content = USExamination.GetInstance().patient.name;
            PatientNamelbl.Content = USExamination.GetInstance().patient.name;

            ObsRTB.Text = USExamination.GetInstance().obs;
            TipsRTB.Text = USExamination.GetInstance().tips;
            Physicianlbl.Content = USExamination.GetInstance().applyDoc;
            Doctorlbl.Content = USExamination.GetInstance().diagDoc;
            Datelbl.Content = USExamination.GetInstance().date;
            USPreferences pref = USPreferences.GetInstance();
            // The hospital name comes from the "Hospital" preference, with "Hospital" as the
            // default, and overwrites report.organization on every load.
            USExamination.GetInstance().report.organization = pref.GetString("Hospital", "Hospital");
            HospitalNamelbl.Content = USExamination.GetInstance().report.organization;
        }

        private void UpdateReportImages()
        {
            // The list is cleared and refilled in slot order, so it mirrors the slots and holds
            // zero to four images, with empty slots skipped.
            USExamination.GetInstance().ReportImages.Clear();
            if (ImageTL.Source != null)
            {
                USExamination.GetInstance().ReportImages.Add((BitmapSource)ImageTL.Source);
            }
            if (ImageTR.Source != null)
            {
                USExamination.GetInstance().ReportImages.Add((BitmapSource)ImageTR.Source);
            }
            if (ImageBL.Source != null)
            {
                USExamination.GetInstance().ReportImages.Add((BitmapSource)ImageBL.Source);
            }
            if (ImageBR.Source != null)
            {
                USExamination.GetInstance().ReportImages.Add((BitmapSource)ImageBR.Source);
            }
        }

        private void ReloadReportImages()
        {
            // A null list leaves the slots untouched. Otherwise all four slots are emptied first,
            // so no image from an earlier state remains, then filled in list order. With six
            // stored images, the first four fill TL, TR, BL and BR and the rest are ignored.
            if (USExamination.GetInstance().ReportImages != null)
            {
                ImageTL.Source = null;
                ImageTR.Source = null;
                ImageBL.Source = null;
                ImageBR.Source = null;
                foreach (var bitmapImage in USExamination.GetInstance().ReportImages)
                {
                    if (ImageTL.Source == null)
                    {
                        ImageTL.Source = bitmapImage;
                    }
                    else if (ImageTR.Source == null)
                    {
                        ImageTR.Source = bitmapImage;
                    }
                    else if (ImageBL.Source == null)
                    {
                        ImageBL.Source = bitmapImage;
                    }
                    else if (ImageBR.Source == null)
                    {
                        ImageBR.Source = bitmapImage;
                    }
                }
            }
        }

        /// <summary>
        /// Observations reach USExamination only on LostFocus, so text typed after the last focus
        /// loss is not stored.
        /// </summary>
        private void ObsRTB_LostFocus(object sender, RoutedEventArgs e)
        {
            USExamination.GetInstance().obs = ObsRTB.Text;
        }

        private void TipsRTB_LostFocus(object sender, RoutedEventArgs e)
        {
            USExamination.GetInstance().tips = TipsRTB.Text;
        }

        /// <summary>
        /// Removes the clicked button's image, then closes the gap. Slots are always filled front
        /// to back, so at most one gap exists, and three ordered shifts move every later image one
        /// slot forward. Deleting TL with all four full gives TL←TR, TR←BL, BL←BR and leaves BR
        /// empty.
        /// </summary>
        private void DeleteCurrentImage(object sender, MouseButtonEventArgs e)
        {
            if (sender == null || !(sender is Button))
            {
                return;
            }
            Button button = (Button)sender;
            if (button.Content == null || !(button.Content is Image))
            {
                return;
            }
            Image image = (Image)button.Content;
            image.Source = null;
            
            if (ImageTL.Source == null && ImageTR.Source != null)
            {
                ImageTL.Source = ImageTR.Source;
                ImageTR.Source = null;
            }

            if (ImageTR.Source == null && ImageBL.Source != null)
            {
                ImageTR.Source = ImageBL.Source;
                ImageBL.Source = null;
            }

            if (ImageBL.Source == null && ImageBR.Source != null)
            {
                ImageBL.Source = ImageBR.Source;
                ImageBR.Source = null;
            }
            
            UpdateReportImages();
            // Marking the event handled stops the button press from reaching handlers further
            // along the route.
            e.Handled = true;
        }

        /// <summary>
        /// Handling the preview right press stops the matching bubbling MouseRightButtonDown from
        /// reaching ordinary handlers for this press.
        /// </summary>
        private void ImageTL_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
