/*
 * Shows ultrasound B frames in enhanced mode together with needle-sensor results, measurements and
 * biopsy guide lines, all on one WPF viewer. Each frame passed to SetRawImage is scan-converted
 * through the shared USDSCor instance to the measure canvas size and labelled with its acquisition
 * values. When the frame's magnetic data is valid, that data goes through NKIxlaRio to the sensor
 * page, the needle length control and IntersectionPointPage. Mouse handlers on the measure canvas
 * place and drag measures, annotations and arrows held by MarkView, draw freehand traces, zoom on
 * vertical swipes while live and page frames on horizontal swipes while frozen. Biopsy buttons
 * step values on the Biopsy singleton within fixed ranges and store each new value in
 * USPreferences.
 */
using AsyncCommandWpfApp.CustomNeedleSelectComboboxResource;
using IxlaRio;
using TorriLin;
using TorriLin.OldUSKit;
using OxyPlot.Wpf;
using FenvoDex.USCommands;
using FenvoDex.Controls;
using FenvoDex.ExtensionMethods;
using FenvoDex.Factories;
using FenvoDex.Model;
using FenvoDex.Properties;
using FenvoDex.USMeasures;
using FenvoDex.Utils;
using FenvoDex.USPages;
using FenvoDex.USPages.Magnetism;
using FenvoDex.USViewers;
using FenvoDex.USWindows;
using FenvoDex.USTools;
using FenvoDex.wirelessusg3;
using FenvoDex.wirelessusg3.USArrowMeasures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using USModels;
using USMeasures;
using OldUSKit.USDSC;
using System.Windows.Documents;
using TorriLin.EVRELIOImages;

namespace FenvoDex
{
    /// <summary>
    /// USMagEnhanceViewer.xaml 的互動邏輯
    /// EnhancedViewer增强模式视图
    /// </summary>
    public partial class USMagEnhanceViewer : USViewer
        , INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by every private setter below; the constructor sets DataContext to this viewer,
        /// so XAML bindings to these properties, including the two commands, refresh through this
        /// event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is given; the
        /// setters in this class pass nameof explicitly, so the name stays right even if a setter
        /// is moved.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the singleton on every read and caches nothing here, so the calibration command
        /// and UpdateMagneticImage always work on the same parser object.
        /// </summary>
        public NKIxlaRio NKIxlaRio
        {
            get
            {
                return NKIxlaRio.GetInstance();
            }
        }
        /// <summary>
        /// Singleton access as well; the combo box takes its item list and its initial selection
        /// from this factory, and a new selection is written back to it.
        /// </summary>
        public NeedleParamsSetDataItemFactory NeedleParamsSetDataItemFactory
        {
            get
            {
                return NeedleParamsSetDataItemFactory.GetInstance();
            }
        }
        /// <summary>
        /// Keeps one volume per image index and draws them on AiCanvas; CreatMark adds the first
        /// value, and MouseMove updates it while an anchor of a cardiac AI measure is dragged.
        /// </summary>
        private USCardiacAIEFView CardiacAIEFView = new USCardiacAIEFView();
        /// <summary>
        /// Calls finish before Draw, so the canvas shows the state that finish leaves behind rather
        /// than the state before it.
        /// </summary>
        public void FinishAIEFView()
        {
            this.CardiacAIEFView.finish();
            this.CardiacAIEFView.Draw(this.AiCanvas);
        }
        /// <summary>
        /// Makes AiCanvas visible before storing the count; nothing else in this class sets that
        /// canvas's visibility.
        /// </summary>
        public void SetAIEFViewImageCount(int imageCount)
        {
            this.AiCanvas.Visibility = Visibility.Visible;
            this.CardiacAIEFView.ImagesCount = imageCount;
        }
        public void ClearAIEFView()
        {
            // Clears the drawn volumes through the view; UpdateState(Live) makes the same call.
            this.CardiacAIEFView.Clear(this.AiCanvas);
        }
        /// <summary>
        /// Every read returns the same USDSCor singleton and, as a side effect, sets its
        /// destination size to the measure canvas, e.g. an 800x600 canvas gives SetDestSize(800,
        /// 600). Before layout, ActualWidth and ActualHeight are 0, and the instance is returned
        /// with whatever destination size it last had.
        /// </summary>
        public USDSCor CurrentDSC
        {
            get
            {
                var dw = MeasureCanvasView.ActualWidth;
                var dh = MeasureCanvasView.ActualHeight;
                var dsCor = USDSCor.GetInstance();
                // The NaN checks keep an unmeasured canvas from resizing the converter to an
                // invalid size.
                if (dw <= 0 || dh <= 0 || double.IsNaN(dw) || double.IsNaN(dh))
                {
                    return dsCor;
                }
                dsCor.SetDestSize(dw, dh);
                return dsCor;
            }
        }

        /// <summary>
        /// Starts at -1 so the first frame always differs from the converter's scale. SetRawImage
        /// compares against it to decide whether to redraw the ruler, and UpdateMarkPoint then
        /// stores the new scale.
        /// </summary>
        private double LastDscor_M_dbScalePixel = -1;

        /// <summary>
        /// Set only by GetInstance; the constructor is private, so one viewer serves the whole
        /// application.
        /// </summary>
        protected static USMagEnhanceViewer instance;
        public override bool IsSupportBiopsy()
        {
            return true;
        }

        /// <summary>
        /// Canvas-pixel points collected while a USMeasureTrace is dragged. Add and Clear change
        /// the list in place and do not go through the setter, so they raise no change
        /// notification. MouseUp turns the points into anchors and then empties the list.
        /// </summary>
        private List<Point> _MeasureTracePointList = new List<Point>();
        private List<Point> MeasureTracePointList
        {
            get
            {
                return _MeasureTracePointList;
            }
            set
            {
                if (Equals(_MeasureTracePointList, value))
                {
                    return;
                }
                _MeasureTracePointList = value;
                OnPropertyChanged(nameof(MeasureTracePointList));
            }
        }

        /// <summary>
        /// Press position of the current drag; it becomes the first point of a trace, so the path
        /// starts where the button went down and not at the first move.
        /// </summary>
        private Point _TraceStartPoint = new Point();
        private Point TraceStartPoint
        {
            get
            {
                return _TraceStartPoint;
            }
            set
            {
                if (Point.Equals(_TraceStartPoint, value))
                {
                    return;
                }
                _TraceStartPoint = value;
                OnPropertyChanged(nameof(TraceStartPoint));
            }
        }
        /// <summary>
        /// A struct whose X and Y are written directly at mouse down; MouseUp measures the
        /// horizontal distance from it to decide whether to page to another frame.
        /// </summary>
        private Point ImageChangeSlideStartPoint;
        private  bool _ImageChangeIsSliding;
        /// <summary>
        /// Set when a left press hits no mark; MouseUp reads it only while frozen and clears it
        /// there.
        /// </summary>
        private bool ImageChangeIsSliding
        {
            get { return _ImageChangeIsSliding; }
            set
            {
                if (_ImageChangeIsSliding == value)
                {
                    return;
                }
                _ImageChangeIsSliding = value;
                OnPropertyChanged(nameof(ImageChangeIsSliding));
            }
        }
        private Point SelectedPoint;

        /// <summary>
        /// 获取类单例实例
        /// </summary>
        /// <returns></returns>
        public static USMagEnhanceViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USMagEnhanceViewer();
            }
            return instance;
        }

        /// <summary>
        /// Upper bound for the geomagnetic sample counter shown on the calibration button, e.g.
        /// "... 15/15" once fifteen or more samples have arrived.
        /// </summary>
        private readonly int MaxEarthCount = 15;
        /// <summary>
        /// Reset to 0 when calibration starts and incremented in UpdateMagneticImage while
        /// NKIxlaRio reports UpdateGeomagneticFieldSize.
        /// </summary>
        private int earthcount;
        /// <summary>
        /// The old* values start at -1, so the first frame writes every label; after that, a label
        /// is rewritten only when its value changes.
        /// </summary>
        int oldGain = -1;
        double oldDepth = -1;
        int oldEnhanceLevel = -1;
        int oldDynamicRange = -1;
        double oldMI = -1;
        double oldTIS = -1;
        /// <summary>
        /// Created here so the stop handlers can read IsEnabled before any move button is pressed;
        /// each press on a move button replaces this with a new timer.
        /// </summary>
        DispatcherTimer timerMoveMeasure = new DispatcherTimer();
        private IntersectionPointPage IntersectionPointPage
        {
            get
            {
                return IntersectionPointPage.GetInstance();
            }
        }
        /// <summary>
        /// The last frame cast to each subtype; a cast yields null when the frame is not of that
        /// type.
        /// </summary>
        private EVRELIOMagneticImage MagneticImage;
        private EVRELIOEnhanceImage EnhanceImage;
        /// <summary>
        /// The order matters. Bindings and labels are set up first, then the base canvas
        /// references, then the needle parameters are loaded and the combo box filled. Commands are
        /// created last, and because their setters raise PropertyChanged, bindings created before
        /// that point still pick them up.
        /// </summary>
        private USMagEnhanceViewer()
        {
            InitializeComponent();
            this.DataContext = this;
            // The viewer is a singleton, so this subscription stays for the life of the
            // application; UpdateBiopsy reapplies the flip transforms whenever Biopsy raises
            // UpdateViewer.
            Biopsy.GetInstance().UpdateViewer += UpdateBiopsy;
            // Bindings are made by property-name strings; WPF binding failures produce no
            // exception, so a renamed property on Patient, Preset or Biopsy would simply leave the
            // label empty.
            UserIdLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("UserId"), Source = Patient.GetInstance() });
            UserNameLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("Name"), Source = Patient.GetInstance() });
            GenderLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("Gender"), Source = Patient.GetInstance() });
            AgeLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("Age"), Source = Patient.GetInstance() }); ;
            InfoStackpanel.SetBinding(Label.VisibilityProperty, new Binding() { Path = new PropertyPath("InfoVisible"), Source = Preset.GetInstance() });
            InfoStackpanel.SetBinding(Label.OpacityProperty, new Binding() { Path = new PropertyPath("StackpanelOpacity"), Source = Preset.GetInstance() });
            // The in-plane guide line and its labels follow Biopsy's properties; the biopsy
            // buttons below change those properties and never touch these elements directly.
            InPlaneCanvas.SetBinding(Label.VisibilityProperty, new Binding() { Path = new PropertyPath("InPlaneVisible"), Source = Biopsy.GetInstance() });
            InPlanePositionLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("InPlanePosition"), Source = Biopsy.GetInstance() });
            InPlaneAngleLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("InPlaneAngle"), Source = Biopsy.GetInstance() });
            InPlaneFivebuttonsGrid.SetBinding(Label.VisibilityProperty, new Binding() { Path = new PropertyPath("InPlaneFivebuttonsVisible"), Source = Biopsy.GetInstance() });
            OutPlanePositionXLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("OutPlaneLeftPosition"), Source = Biopsy.GetInstance() });
            OutPlanePositionYLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("OutPlanePosition"), Source = Biopsy.GetInstance() });
            OutPlaneRadiusLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("OutPlaneDSCRadius"), Source = Biopsy.GetInstance() });
            InPlanePositionLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("InPlanePosition"), Source = Biopsy.GetInstance() });
            InPlaneAngleLabel.SetBinding(ContentProperty, new Binding() { Path = new PropertyPath("InPlaneAngle"), Source = Biopsy.GetInstance() });
            InPlaneLine.SetBinding(Line.X1Property, new Binding() { Path = new PropertyPath("InPlaneX1"), Source = Biopsy.GetInstance() });
            InPlaneLine.SetBinding(Line.X2Property, new Binding() { Path = new PropertyPath("InPlaneX2"), Source = Biopsy.GetInstance() });
            InPlaneLine.SetBinding(Line.Y1Property, new Binding() { Path = new PropertyPath("InPlaneY1"), Source = Biopsy.GetInstance() });
            InPlaneLine.SetBinding(Line.Y2Property, new Binding() { Path = new PropertyPath("InPlaneY2"), Source = Biopsy.GetInstance() });
            OutPlaneCanvas.SetBinding(Label.VisibilityProperty, new Binding() { Path = new PropertyPath("OutPlaneVisible"), Source = Biopsy.GetInstance() });
            OutPlaneSevenbuttonsGrid.SetBinding(Label.VisibilityProperty, new Binding() { Path = new PropertyPath("OutPlaneSevenbuttonsVisible"), Source = Biopsy.GetInstance() });
            OutPlaneUpLine.SetBinding(Line.X1Property, new Binding() { Path = new PropertyPath("OutPlaneUpperX1"), Source = Biopsy.GetInstance() });
            OutPlaneUpLine.SetBinding(Line.X2Property, new Binding() { Path = new PropertyPath("OutPlaneUpperX2"), Source = Biopsy.GetInstance() });
            OutPlaneUpLine.SetBinding(Line.Y1Property, new Binding() { Path = new PropertyPath("OutPlaneUpperY1"), Source = Biopsy.GetInstance() });
            OutPlaneUpLine.SetBinding(Line.Y2Property, new Binding() { Path = new PropertyPath("OutPlaneUpperY2"), Source = Biopsy.GetInstance() });
            OutPlaneEllipse.SetBinding(Ellipse.WidthProperty, new Binding() { Path = new PropertyPath("OutPlanePixelRadius"), Source = Biopsy.GetInstance() });
            OutPlaneEllipse.SetBinding(Ellipse.HeightProperty, new Binding() { Path = new PropertyPath("OutPlanePixelRadius"), Source = Biopsy.GetInstance() });
            OutPlaneEllipse.SetBinding(Canvas.TopProperty, new Binding() { Path = new PropertyPath("Top"), Source = Biopsy.GetInstance() });
            OutPlaneEllipse.SetBinding(Canvas.LeftProperty, new Binding() { Path = new PropertyPath("Left"), Source = Biopsy.GetInstance() });
            OutPlaneBottomLine.SetBinding(Line.X1Property, new Binding() { Path = new PropertyPath("OutPlaneBottomX1"), Source = Biopsy.GetInstance() });
            OutPlaneBottomLine.SetBinding(Line.X2Property, new Binding() { Path = new PropertyPath("OutPlaneBottomX2"), Source = Biopsy.GetInstance() });
            OutPlaneBottomLine.SetBinding(Line.Y1Property, new Binding() { Path = new PropertyPath("OutPlaneBottomY1"), Source = Biopsy.GetInstance() });
            OutPlaneBottomLine.SetBinding(Line.Y2Property, new Binding() { Path = new PropertyPath("OutPlaneBottomY2"), Source = Biopsy.GetInstance() });
            // The text of StateLabel also acts as the viewer state: MouseUp compares it with
            // StateLive and StateFreeze to choose between zooming and paging.
            StateLabel.Content = Properties.Resources.StateLive;
            biopsyEnhanceCheck.Content = Properties.Resources.EnhanceTip;
            CalibrationEnvironmentMag.Content = Properties.Resources.CalibrateGeoField;
            CalibrationEnvironmentMag.ToolTip = Properties.Resources.CalibrateGeoFieldTooltip;
            NeedlePresetEditButton.Content = Properties.Resources.Edit;
            // The named canvas and grid are stored in the inherited MeasureCanvas and
            // MeasureMoveGrid; measureOrMark.Draw in MouseDown draws through MeasureCanvas.
            MeasureCanvas = MeasureCanvasView;
            MeasureMoveGrid = gridMoves;
            // Before layout CurrentDSC keeps its previous size; the null-conditional leaves Source
            // null when there is no gray bar.
            GrayImage.Source = CurrentDSC.GetGrayBar()?.ToBitmapSource();

            needleXZframe.Content = IntersectionPointPage;
            //update parsers
            double lse = Preferences.GetDouble(CalculateNeedleDLL.LseStr, CalculateNeedleDLL.L_S_E);
            double needleLength = Preferences.GetDouble(CalculateNeedleDLL.NeedleLengthStr, CalculateNeedleDLL.NeedleLength);
            // Writes the values back to Preferences as well; a preset picked later through
            // NeedleParamsComboBox_SelectionChanged overwrites the static values but not these
            // stored ones.
            this.UpdateNeedleParams(lse, needleLength);
            InitNeedleParamComboboxData();
            //initialize commands
            InitCommands();
        }
        /// <summary>
        /// Fills the combo box from the factory's list and selects the factory's current preset.
        /// </summary>
        void InitNeedleParamComboboxData()
        {
            NeedleParamsComboBox.ItemsSource = NeedleParamsSetDataItemFactory.NeedleParamsDataForSetList;
            NeedleParamsComboBox.SelectedItem = NeedleParamsSetDataItemFactory.SelectedNeedleParamsPreset;
        }
        /// <summary>
        /// Sets the two static needle values and persists them. If any step throws, both values are
        /// set to -1 and 35 and the exception text is shown in a message box, so later needle
        /// calculations never run on half-written values.
        /// </summary>
        void UpdateNeedleParams(double lse, double needleLength)
        {
            try
            {
                CalculateNeedleDLL.L_S_E = lse;
                CalculateNeedleDLL.NeedleLength = needleLength;
                Preferences.PutDouble(CalculateNeedleDLL.LseStr, CalculateNeedleDLL.L_S_E);
                Preferences.PutDouble(CalculateNeedleDLL.NeedleLengthStr, CalculateNeedleDLL.NeedleLength);
            }
            catch (Exception ex1)
            {
                CalculateNeedleDLL.L_S_E = -1;
                CalculateNeedleDLL.NeedleLength = 35;
                MessageBox.Show(ex1.ToString());
            }
        }
        public void SetMagneticInfo(string maginfo)
        {
            // Refreshes the intersection page's state; the text passed in is not read here.
            this.IntersectionPointPage.UpdateState();
        }
        /// <summary>
        /// index is zero-based and the label is one-based: index 0 of 10 shows "1/10". The index is
        /// also the key for cardiac AI volumes.
        /// </summary>
        public override void UpdateCount(int index, int count)
        {
            CurrentImageIndex = index;
            int indexNew = index + 1;
            ImageCountLabel.Content = indexNew.ToString() + "/" + count.ToString();
        }
        private int _CurrentImageIndex;
        private int CurrentImageIndex
        {
            get
            {
                return _CurrentImageIndex;
            }
            set
            {
                if (_CurrentImageIndex == value)
                {
                    return;
                }

                _CurrentImageIndex = value;
                OnPropertyChanged(nameof(CurrentImageIndex));
            }
        }
        /// <summary>
        /// Starts as Unknown, the same value UpdateState maps to the saved-image label.
        /// </summary>
        private ViewerState _CurrentViewState = ViewerState.Unknown;
        private ViewerState CurrentViewState
        {
            get
            {
                return _CurrentViewState;
            }
            set
            {
                if (_CurrentViewState == value)
                {
                    return;
                }
                _CurrentViewState = value;
                OnPropertyChanged(nameof(CurrentViewState));
            }
        }
        /// <summary>
        /// Every state sets StateLabel, and MouseUp reads that text. Unknown shows the saved-image
        /// text, Freeze the frozen text, Live clears all marks, and any other value counts as
        /// replay.
        /// </summary>
        public override void UpdateState(ViewerState freeze)
        {
            CurrentViewState = freeze;

            if (freeze == ViewerState.Unknown)
            {
                StateLabel.Content = Properties.Resources.SavedImage;
                return;
            }
            if (freeze == ViewerState.Freeze)
            {
                StateLabel.Content = Properties.Resources.StateFreeze;
                return;
            }
            if (freeze == ViewerState.Live)
            {
                // Going live drops the mark group and clears the measure canvas and AiCanvas, so
                // no measurement made on a frozen frame stays on screen over live images.
                MarkView.TheMarkGroup = null;
                Clear(MeasureCanvasView);
                CardiacAIEFView.Clear(AiCanvas);
                StateLabel.Content = Properties.Resources.StateLive;
                return;
            }
            StateLabel.Content = (Properties.Resources.StateReplay);
        }

        /// <summary>
        /// The parameter holds the selected item itself, not an index; the as cast makes anything
        /// other than a NeedleParamsSetDataItem a no-op. All preset fields are copied into the
        /// static CalculateNeedleDLL values. Unlike UpdateNeedleParams, nothing is written to
        /// Preferences.
        /// </summary>
        void UpdateNeedlePreset(object selectedNeedleParamIndex)
        {
            NeedleParamsSetDataItem selectedNeedleParamsDataItem = selectedNeedleParamIndex as NeedleParamsSetDataItem;
            if (selectedNeedleParamsDataItem != null)
            {
                CalculateNeedleDLL.L_S_E = selectedNeedleParamsDataItem.L_S_E;
                CalculateNeedleDLL.NeedleLength = selectedNeedleParamsDataItem.NeedleLength;
                CalculateNeedleDLL.Se = selectedNeedleParamsDataItem.Se;
                CalculateNeedleDLL.Sl = selectedNeedleParamsDataItem.Sl;
                CalculateNeedleDLL.Lm = selectedNeedleParamsDataItem.Lm;
                CalculateNeedleDLL.Lm2 = selectedNeedleParamsDataItem.Lm2;
                CalculateNeedleDLL.Hd = selectedNeedleParamsDataItem.Hd;
                CalculateNeedleDLL.Dh = selectedNeedleParamsDataItem.Dh;
                CalculateNeedleDLL.Sd = selectedNeedleParamsDataItem.Sd;
                CalculateNeedleDLL.MaxError = selectedNeedleParamsDataItem.MaxError;
                CalculateNeedleDLL.ST = selectedNeedleParamsDataItem.ST;
                CalculateNeedleDLL.NeedleLengthen = selectedNeedleParamsDataItem.NeedleLengthen;
             }
        }
        /// <summary>
        /// Mirrors the image, green point and both guide canvases about the measure canvas centre,
        /// taken from its current ActualWidth and ActualHeight. Results per case, horizontal then
        /// vertical: false/false gives (1,1); false/true gives (1,-1); true/false gives (-1,1);
        /// true/true gives (-1,-1). The ruler is never mirrored horizontally, only vertically when
        /// VerticalRevert is set.
        /// </summary>
        void UpdateBiopsy()
        {
            if (!Biopsy.GetInstance().HorizontalRevert)
            {
                if (Biopsy.GetInstance().VerticalRevert)
                {
                    var scaleTransform = new ScaleTransform(1, -1, MeasureCanvasView.ActualWidth / 2, MeasureCanvasView.ActualHeight / 2);
                    imageView.RenderTransform = scaleTransform;
                    GreenPointCanvas.RenderTransform = scaleTransform;
                    InPlaneCanvas.RenderTransform = scaleTransform;
                    OutPlaneCanvas.RenderTransform = scaleTransform;
                    var scaleRuler = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                    CanvasRuler.RenderTransform = scaleRuler;
                }
            }
            else
            if (Biopsy.GetInstance().HorizontalRevert)
            {
                if (!Biopsy.GetInstance().VerticalRevert)
                {
                    var scaleTransform = new ScaleTransform(-1, 1, MeasureCanvasView.ActualWidth / 2, MeasureCanvasView.ActualHeight / 2);
                    imageView.RenderTransform = scaleTransform;
                    GreenPointCanvas.RenderTransform = scaleTransform;
                    InPlaneCanvas.RenderTransform = scaleTransform;
                    OutPlaneCanvas.RenderTransform = scaleTransform;
                }
                // Reached whenever HorizontalRevert is set; when VerticalRevert is set too, the
                // second block below replaces this with a vertical flip.
                var scaleRuler = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = scaleRuler;
            }
            // Runs after the block above: for true/true, the earlier part set only the ruler, and
            // this block sets the image transforms.
            if (Biopsy.GetInstance().HorizontalRevert)
            {
                if (Biopsy.GetInstance().VerticalRevert)
                {
                    var scaleTransform = new ScaleTransform(-1, -1, MeasureCanvasView.ActualWidth / 2, MeasureCanvasView.ActualHeight / 2);
                    imageView.RenderTransform = scaleTransform;
                    GreenPointCanvas.RenderTransform = scaleTransform;
                    InPlaneCanvas.RenderTransform = scaleTransform;
                    OutPlaneCanvas.RenderTransform = scaleTransform;
                    var scaleRuler = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                    CanvasRuler.RenderTransform = scaleRuler;
                }
            }
            else
            {
                if (!Biopsy.GetInstance().HorizontalRevert)
                {
                    if (!Biopsy.GetInstance().VerticalRevert)
                    {
                        var scaleTransform = new ScaleTransform(1, 1, MeasureCanvasView.ActualWidth / 2, MeasureCanvasView.ActualHeight / 2);
                        imageView.RenderTransform = scaleTransform;
                        GreenPointCanvas.RenderTransform = scaleTransform;
                        InPlaneCanvas.RenderTransform = scaleTransform;
                        OutPlaneCanvas.RenderTransform = scaleTransform;
                        var scaleRuler = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                        CanvasRuler.RenderTransform = scaleRuler;
                    }
                }
            }
        }
        #region Needle preset edit command group
        /// <summary>
        /// ShowDialog blocks until the editor closes; the main window owns the dialog, so it stays
        /// on top of it.
        /// </summary>
        void NeedlePresetEditExec(object param)
        {
            var needlePresetEditWin = new USNeedlePresetEditWin()
            {
                Owner = Application.Current.MainWindow
            }; needlePresetEditWin.ShowDialog();
        }

        /// <summary>
        /// The editor can be opened only when the viewer is not live.
        /// </summary>
        bool NeedlePresetEditCanExec()
        {
            if (IsLive)
            {
                return false;
            }
            return true;
        }
        private ICommand _NeedlePresetEditCommand;
        public ICommand NeedlePresetEditCommand
        {
            get
            {
                return _NeedlePresetEditCommand;
            }
            set
            {
                if (Equals(_NeedlePresetEditCommand, value))
                {
                    return;
                }
                _NeedlePresetEditCommand = value;
                OnPropertyChanged(nameof(NeedlePresetEditCommand));
            }
        }
        #endregion
        #region Calibration::geomagnetic field command group
        /// <summary>
        /// Starts geomagnetic calibration. If the viewer is not live, it calls ToggleLive on the
        /// probe, since samples arrive only through frames in SetRawImage. The counter is reset
        /// after calibration is enabled, and UpdateMagneticImage counts from there.
        /// </summary>
        void CalibrationGeomagneticExec(object param)
        {
            if(!IsLive)
            {
                OperateProbe?.ToggleLive();
            }
            NKIxlaRio.EnableGeomagneticFieldCalibration();
            earthcount = 0;
        }

        /// <summary>
        /// Needs a connected probe; with no probe, or with OperateProbe null, the command is
        /// disabled.
        /// </summary>
        bool CalibrationGeomagneticCanExec()
        {
            if (OperateProbe != null && OperateProbe.IsConnected)
            {
                return true;
            }
            return false;
        }
        private ICommand _CalibrationGeomagneticCommand;
        public ICommand CalibrationGeomagneticCommand
        {
            get
            {
                return _CalibrationGeomagneticCommand;
            }
            set
            {
                if (Equals(_CalibrationGeomagneticCommand, value))
                {
                    return;
                }
                _CalibrationGeomagneticCommand = value;
                OnPropertyChanged(nameof(CalibrationGeomagneticCommand));
            }
        }
        #endregion
        /// <summary>
        /// RelayCommand pairs each action with its can-execute check; the setters notify, so
        /// buttons bound before this runs still get the commands.
        /// </summary>
        void InitCommands()
        {
            NeedlePresetEditCommand = new RelayCommand(NeedlePresetEditExec, NeedlePresetEditCanExec);
            CalibrationGeomagneticCommand = new RelayCommand(CalibrationGeomagneticExec, CalibrationGeomagneticCanExec);
        }
        /// <summary>
        /// 更新图像上的信息
        /// </summary>
        /// <param name="rawImage"></param>
        private void UpdateImageInfo(EVRELIOEnhanceImage rawImage)
        {
            // Always rewritten, because the capture time changes with every frame, unlike the
            // cached values below.
            this.timeLabel.Text = rawImage.TimeCap.ToString("yyyy-MM-dd HH:mm:ss");
            // Example: a second frame with the same gain of 60 skips this block, and the label
            // keeps "GN:60dB".
            if (oldGain != rawImage.Gain)
            {
                oldGain = rawImage.Gain;
                gainLabel.Content = string.Format("GN:{0}dB", oldGain);
            }
            double depth = rawImage.GetNominalDepth(); ;
            // Stored in the static field as well, because the out-plane up and down buttons use it
            // as the largest allowed OutPlanePosition.
            USViewers.USViewer.imagedepth = depth;
            if (this.oldDepth != depth)
            {
                oldDepth = depth;
                this.depthLabel.Content = string.Format("D:{0}mm", oldDepth);
            }
            // MI and TIS come from B-mode parameters for the frame's harmonic setting and are
            // shown with one decimal, e.g. 1.23 shows as "1.2".
            USModels.USParam usparam = rawImage.GetUSParam(ProbeMode.B, rawImage.Harmonic);
            if (this.oldMI != usparam.MI)
            {
                oldMI = usparam.MI;
                this.MILabel.Content = oldMI.ToString("0.0");
            }
            if (this.oldTIS != usparam.TIS)
            {
                oldTIS = usparam.TIS;
                this.TISLabel.Content = oldTIS.ToString("0.0");
            }
            if (oldEnhanceLevel != rawImage.EnhanceLevel)
            {
                oldEnhanceLevel = rawImage.EnhanceLevel;
                this.ENHLabel.Content = "ENH: " + oldEnhanceLevel.ToString();
            }
            if (this.oldDynamicRange != rawImage.DynamicRange)
            {
                oldDynamicRange = rawImage.DynamicRange;
                this.DRLabel.Content = "DR: " + oldDynamicRange.ToString();
            }
            this.oldHarmonic = rawImage.Harmonic;
            // The frequency label is rebuilt on every frame; harmonic frames get an H prefix, e.g.
            // 5.0 MHz shows "F: H5.0 MHz".
            if (rawImage.Harmonic)
            {
                this.FLabel.Content = "F: H" + rawImage.Frequency.ToString("0.0") + " MHz";
            }
            else
            {
                this.FLabel.Content = "F: " + rawImage.Frequency.ToString("0.0") + " MHz";
            }
        }
        bool? oldHarmonic = null;

        /// <summary>
        /// Null until the first enhanced frame, which forces the first ruler draw; later frames are
        /// compared with SequenceEqual.
        /// </summary>
        double[] oldFocuses = null;

        /// <summary>
        /// Shows a B frame: the scan-converted image, the gray bar, the depth ruler with the focus
        /// marks and the image labels; a frame with needle sensor data goes on to the needle
        /// views. Before the viewer has a size the frame is kept and Page_Loaded shows it.
        /// </summary>
        public override void SetRawImage(EVRELIORawImage rawImage)
        {
            // A null frame leaves the current image and generalImage unchanged.
            if (rawImage == null)
            {
                return;
            }
            // Stored before the size check, so Page_Loaded, USViewer_SizeChanged and CreatMark can
            // render this frame later.
            generalImage = rawImage;
            // Before layout the canvas has no size; the flag tells Page_Loaded to call this method
            // again.
            if (MeasureCanvasView.ActualWidth <= 0 || MeasureCanvasView.ActualHeight <= 0)
            {
                NeedReloadImage = true;
                return;
            }
            USDSCor dsCor = CurrentDSC;
            imageView.Source = dsCor.DscImage(rawImage)?.ToBitmapSource();
            GrayImage.Source = dsCor.GetGrayBar()?.ToBitmapSource();
            EnhanceImage = rawImage as EVRELIOEnhanceImage;
            if (EnhanceImage != null)
            {
                UpdateImageInfo(EnhanceImage);
                double[] focuses = EnhanceImage.FocusList();
                // The ruler and the biopsy guide are redrawn only when the scale or the focuses
                // change.
                if (LastDscor_M_dbScalePixel != dsCor.M_dbScalePixel || oldFocuses == null || !focuses.SequenceEqual(oldFocuses))
                {
                    // This condition compares the scale stored by the previous UpdateMarkPoint, so
                    // a scale change both redraws the ruler and moves the green point on the same
                    // frame.
                    oldFocuses = focuses;
                    USScaleView.DrawScaleFocus(CanvasRuler, focuses, dsCor.M_dbScalePixel, Brushes.White);
                    Biopsy.GetInstance().Update();
                }
            }
            // Must run after the ruler check above, because it stores the new scale; in the other
            // order, a scale change would no longer trigger the ruler redraw.
            UpdateMarkPoint(dsCor);
            MagneticImage = rawImage as EVRELIOMagneticImage;
            // Only frames whose validity tuple has true as its first item reach the needle code;
            // other magnetic frames are shown as plain images.
            if (MagneticImage != null && MagneticImage.IsMagneticSensorDataValid.Item1)
            {
                UpdateMagneticImage(MagneticImage);
            }
            // While frozen or replaying, marks are redrawn over each new frame; going live has
            // already cleared them.
            if (!IsLive)
            {
                MarkView?.Draw(MeasureCanvasView);
            }
        }

        /// <summary>
        /// The needle sensor data of a frame: while calibrating, the sample goes to the calibration
        /// (the earth-field samples are counted on the calibration button); the values go to the
        /// sensor page, and the needle worked out from them to the needle views.
        /// </summary>
        private void UpdateMagneticImage(EVRELIOMagneticImage magneticImage)
        {
            // The sample is parsed only while the parser is not Ready; any exception drops this
            // sample without stopping the frame.
            if (NKIxlaRio.CurrentNeedleState != Geomagnetic.Ready)
            {
                try
                {
                    NKIxlaRio.Parse(magneticImage.MagneticSensorData);
                }
                catch (Exception)
                {
                    // Calibration parameters missing: the sample is not used.
                }
            }
            if (NKIxlaRio.CurrentNeedleState == Geomagnetic.UpdateGeomagneticFieldSize)
            {
                // Capped, so the label never goes past the maximum: 14 becomes 15, and 15 stays
                // 15.
                earthcount = Math.Min(earthcount + 1, MaxEarthCount);
                CalibrationEnvironmentMag.Content = Properties.Resources.CalibrateGeoField + " " + earthcount + "/" + MaxEarthCount;
            }
            else
            {
                // Outside the field-size step the counter is hidden, but earthcount keeps its
                // value until the next calibration starts.
                CalibrationEnvironmentMag.Content = Properties.Resources.CalibrateGeoField;
            }
            // The sensor values are copied into an array for the three-value page.
            MagneticSensor3ValuesPage.GetInstance().UpdateValues(magneticImage.MagneticSensorData.ToArray());
            NeedleLengthDisplayUserControl.SetNeedleLength(CalculateNeedleDLL.NeedleLength);
            // Sensor values can arrive without a needle location; the intersection page is updated
            // only when there is one, using the converter sized to the canvas.
            if (magneticImage.NeedleLocationData != null)
            {
                IntersectionPointPage.Update(magneticImage.NeedleLocationData, magneticImage, CurrentDSC);
            }
        }

        /// <summary>
        /// A null selection, such as while the item list is reset, is ignored, so the factory and
        /// the static needle values keep the last preset.
        /// </summary>
        private void NeedleParamsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NeedleParamsComboBox.SelectedItem == null)
            {
                return;
            }
            // The factory is updated before the values are applied, so a later
            // InitNeedleParamComboboxData selects this preset again.
            NeedleParamsSetDataItemFactory.SelectedNeedleParamsPreset = NeedleParamsComboBox.SelectedItem;
            UpdateNeedlePreset(NeedleParamsComboBox.SelectedItem);
        }

        bool _IsMouseDown;
        /// <summary>
        /// Set by a left press on the canvas and cleared on release; MouseMove draws a trace only
        /// when this and the left button are both down, so a drag that starts outside the canvas
        /// draws nothing.
        /// </summary>
        private bool IsMouseDown
        {
            get { return _IsMouseDown; }
            set
            {
                if (_IsMouseDown == value)
                {
                    return;
                }
                _IsMouseDown = value;
                OnPropertyChanged(nameof(IsMouseDown));
            }
        }

        Point _ActionMousePoint;
        /// <summary>
        /// Press position in canvas pixels; it is the anchor for annotations and arrows, the
        /// hit-test point, and the starting point for the zoom swipe in MouseUp.
        /// </summary>
        private Point ActionMousePoint
        {
            get { return _ActionMousePoint; }
            set
            {
                if (Point.Equals(_ActionMousePoint, value))
                {
                    return;
                }
                _ActionMousePoint = value;
                OnPropertyChanged(nameof(ActionMousePoint));
            }
        }
        #region event handlers
        /// <summary>
        /// 重画标记
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ultrasoundView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts an action. The order matters. First, a measure still
            // being placed gets the click as an anchor. Next, an annotation, then an arrow, still
            // being placed gets it. Otherwise the click hit-tests existing marks.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                // Each new press starts an empty trace.
                MeasureTracePointList.Clear();
                ActionMousePoint = e.GetPosition(MeasureCanvasView);
                TraceStartPoint =
                    new Point(ActionMousePoint.X, ActionMousePoint.Y);
                // ReDSCMap turns canvas pixels into the scan-converted coordinates that most
                // measures use for their anchors.
                var dsMouse = CurrentDSC.ReDSCMap(ActionMousePoint.X, ActionMousePoint.Y);
                if (MarkView.CreatingMeasure != null
                    && !MarkView.CreatingMeasure.IsCreateYet()
                    && !(MarkView.CreatingMeasure is USMeasureTrace))
                {
                    // The bladder and volume axis measures keep canvas pixels and take them through
                    // AddAnchor(Point).
                    if (MarkView.CreatingMeasure is USMeasureCanniaoYuliang || MarkView.CreatingMeasure is USMeasureVolume)
                    {
                        MarkView.CreatingMeasure.AddAnchor(ActionMousePoint, "0");
                    }
                    else
                    {
                        (MarkView.CreatingMeasure).AddAnchor(dsMouse.X, dsMouse.Y, "0");
                    }
                    // The anchor just added may complete the measure; when it does, the move
                    // controls are hidden and creation ends, so the next click is hit-tested.
                    if (MarkView.CreatingMeasure.IsCreateYet())
                    {
                        HideMoveMeasureControls();
                        MarkView.CreatingMeasure = null;
                    }
                    MarkView?.Draw(MeasureCanvasView);
                }
                //当存在着标注，并且其没有创建完成
                else if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                {
                    (MarkView.CreatingAnnotate).AddAnchor(ActionMousePoint, "0");
                    // A finished annotation becomes the selected one and leaves creation.
                    if ((MarkView.CreatingAnnotate).IsCreateYet())
                    {
                        MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                        MarkView.CreatingAnnotate = null;
                    }
                    MarkView?.Draw(MeasureCanvasView);
                }
                // An arrow from the menu takes its one anchor from this click.
                else if (MarkView.CreatingArrow != null)
                {
                    MarkView.CreatingArrow.AddAnchor(ActionMousePoint);
                    MarkView.SelectedArrow = MarkView.CreatingArrow;
                    MarkView.CreatingArrow = null;
                    MarkView?.Draw(MeasureCanvasView);
                }
                else
                {
                    var measureOrMark = MarkView.HitTest(ActionMousePoint);
                    if (measureOrMark == null)
                    {
                        // A press on empty image starts a possible horizontal swipe, which MouseUp
                        // handles only while frozen.
                        ImageChangeSlideStartPoint.X = ActionMousePoint.X;
                        ImageChangeSlideStartPoint.Y = ActionMousePoint.Y;
                        ImageChangeIsSliding = true;
                    }
                    //SHOW MOVE CONTROLS
                    if (measureOrMark != null)
                    {
                        //press to move anchor mode
                        if (!PressToMoveAnchor)
                        {
                            // With PressToMoveAnchor off, clicks on a mark toggle anchor moving:
                            // the first click turns it on, the second turns it off and hides the
                            // move controls.
                            if (!AnchorMoving)
                            {
                                AnchorMoving = true;
                            }
                            else
                            {
                                AnchorMoving = false;
                                HideMoveMeasureControls();
                            }
                        }

                        measureOrMark.Draw(MeasureCanvas);
                        // Only measures show the move arrows; annotations and arrows are only
                        // redrawn.
                        if (measureOrMark is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                            MarkView?.Draw(MeasureCanvasView);
                        }
                    }
                    else
                    {
                        HideMoveMeasureControls();
                    }
                }
            }
            // Runs for every button, so a right or middle click also redraws the marks.
            MarkView?.Draw(MeasureCanvasView);
        }

        /// <summary>
        /// Last point added to a trace; a move event with the same position is ignored, so no
        /// zero-length segments are added.
        /// </summary>
        Point lastPosition = new Point();
        //鼠标移动
        private void ultrasoundView_MouseMove(object sender, MouseEventArgs e)
        {
            // Taken before clamping; the trace branch and the anchor drag each clamp it to the
            // canvas.
            Point currentPoint = e.GetPosition(MeasureCanvasView);

            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                //修正当鼠标运动到边界是测量点会贴在边界上
                if (currentPoint.X <= 0)
                    currentPoint.X = 0;
                if (currentPoint.X > MeasureCanvasView.ActualWidth)
                    currentPoint.X = MeasureCanvasView.ActualWidth;
                if (currentPoint.Y <= 0)
                    currentPoint.Y = 0;
                if (currentPoint.Y > MeasureCanvasView.ActualHeight)
                    currentPoint.Y = MeasureCanvasView.ActualHeight;
                //设置测量轨迹
                try
                {
                    if (MarkView.CreatingMeasure != null
                        && !MarkView.CreatingMeasure.IsCreateYet()
                        && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        // Repeated move events at the same pixel are skipped.
                        if (lastPosition.Equals(currentPoint))
                        {
                            return;
                        }
                        lastPosition.X = currentPoint.X;
                        lastPosition.Y = currentPoint.Y;
                        // The first entry is the press point and not the current point, so the
                        // path starts where the button went down.
                        if (MeasureTracePointList.Count() == 0)
                        {
                            MeasureTracePointList.Add(
                                new Point(TraceStartPoint.X, TraceStartPoint.Y));
                        }
                        else
                        {
                            MeasureTracePointList.Add(currentPoint);
                        }
                        // Duplicates are removed before the segment is chosen. Example: list [S,
                        // P1] with current point P1 gives count 2 and a red line from S to P1.
                        // With a single distinct point, nothing is drawn.
                        var eachPointList = MeasureTracePointList.Distinct().ToList();
                        int count = eachPointList.Count();
                        if (currentPoint != TraceStartPoint)
                        {
                            var startPoint = TraceStartPoint;
                            //画线
                            Line line = new Line();
                            line.Stroke = Brushes.Red;
                            line.StrokeThickness = 1;
                            if (count < 2) return;
                            line.X1 = eachPointList[count - 2].X;
                            line.Y1 = eachPointList[count - 2].Y;
                            line.X2 = currentPoint.X;
                            line.Y2 = currentPoint.Y;
                            // The name marks this line as temporary: MouseUp removes every child
                            // named TraceLine before the trace becomes anchors.
                            line.Name = "TraceLine";
                            MeasureCanvasView.Children.Add(line);
                        }
                        // Returns whether or not a line was drawn, so the anchor drag below never
                        // runs during a trace.
                        return;
                    }
                }
                catch (Exception ex)
                {

                }
            }
            // The anchor follows the pointer on every move when PressToMoveAnchor is off, and only
            // while the left button is held when it is on; the position is clamped to the canvas
            // first.
            if (MarkView.SelectedAnchor != null && MarkView.SelectedMeasure.IsCreateYet())
            {
                if (!PressToMoveAnchor || e.LeftButton == MouseButtonState.Pressed)
                {
                    if (currentPoint.Y < 0)
                    {
                        currentPoint.Y = 0;
                    }
                    if (currentPoint.Y > MeasureCanvasView.ActualHeight)
                    {
                        currentPoint.Y = MeasureCanvasView.ActualHeight;
                    }
                    if (currentPoint.X < 0)
                    {
                        currentPoint.X = 0;
                    }
                    if (currentPoint.X > MeasureCanvasView.ActualWidth)
                    {
                        currentPoint.X = MeasureCanvasView.ActualWidth;
                    }
                    MarkView.SelectedMeasure.SetPosition(
                        currentPoint.X,
                        currentPoint.Y);
                    MarkView.SelectedMeasure.Draw(MeasureCanvasView);
                    // For the cardiac AI measure, moving an anchor replaces the volume stored for
                    // the current image index; the time is passed as null here, while CreatMark
                    // passes the frame's capture time.
                    if (MarkView.SelectedMeasure is USMeasureCardiacAIEF selectedMeasureCardiacAIEF)
                    {
                        this.CardiacAIEFView.AddOrUpdateVolume(this.AiCanvas, this.CurrentImageIndex, selectedMeasureCardiacAIEF.Volume, null);
                        this.CardiacAIEFView.Draw(this.AiCanvas);
                    }
                }
            }
        }

private void ultrasoundView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores a release that had no press on the canvas, such as a button pressed
            // elsewhere and released here.
            if (IsMouseDown)
            {
                IsMouseDown = false;
                Point currentPoint = e.GetPosition(MeasureCanvasView);
                // Zoom swipe: only when nothing is selected or being created and the label reads
                // live. A release more than 30 px above the press zooms in, more than 30 px below
                // zooms out; e.g. press at Y 300 and release at Y 260 calls IncreseZoom.
                if (MarkView.SelectedAnnotate == null
                    && MarkView.SelectedMeasure == null
                    && MarkView.CreatingAnnotate == null
                    && MarkView.CreatingMeasure == null
                    && StateLabel.Content.ToString() == Properties.Resources.StateLive)
                {
                    var mouseMove_Y = e.GetPosition(MeasureCanvasView).Y;
                    if (mouseMove_Y < ActionMousePoint.Y - 30)
                    {
                        OperateProbe.IncreseZoom();
                    }
                    if (mouseMove_Y > ActionMousePoint.Y + 30)
                    {
                        OperateProbe.DecreseZoom();
                    }
                }
                //画图
                if (ImageChangeIsSliding && StateLabel.Content.ToString() == Properties.Resources.StateFreeze)
                {
                    if (currentPoint.X - ImageChangeSlideStartPoint.X > 120)
                    {
                        SlideRight();
                    }
                    if (currentPoint.X - ImageChangeSlideStartPoint.X < -120)
                    {
                        SlideLeft();
                    }
                    ImageChangeIsSliding = false;
                }
                //设置测量轨迹
                if (MarkView.CreatingMeasure != null
                    && !MarkView.CreatingMeasure.IsCreateYet()
                    && MarkView.CreatingMeasure is USMeasureTrace)
                {
                    // The temporary TraceLine segments are removed one per pass. After each
                    // removal the scan starts again, because the children shift down; the inner
                    // foreach sets loop to false once no TraceLine is left, and an empty canvas
                    // also ends the loop.
                    var measureTrace = (USMeasureTrace)MarkView.CreatingMeasure;
                    bool loop = true;
                    while (loop)
                    {
                        int count = MeasureCanvasView.Children.Count;
                        if (count == 0)
                        {
                            loop = false;
                        }
                        int t = 0;
                        for (t = 0; t < count; t++)
                        {
                            Line l = new Line();
                            if (MeasureCanvasView.Children[t] is Line)
                                l = (Line)MeasureCanvasView.Children[t];
                            if (MeasureCanvasView.Children[t] is Line
                                && l.Name.ToString() == "TraceLine")
                            {
                                MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[t]);
                                break;

                            }
                            foreach (var item in MeasureCanvasView.Children)
                            {
                                Line ll = new Line();
                                if (item is Line
                                    && ((Line)item).Name.ToString() == "TraceLine")
                                {
                                    loop = true;

                                    break;
                                }
                                loop = false;
                            }
                        }
                    }
                    // The collected canvas points are converted to scan-converted coordinates
                    // before they become anchors. The trace is then closed; creation ends unless
                    // a trace ratio still needs its second outline.
                    for (int i = 0; i < MeasureTracePointList.Count; i++)
                    {
                        // Each point is converted on its own, in the order collected, so the
                        // anchors keep the drawing order.
                        var point = MeasureTracePointList[i];
                        var dsMouse
                            = CurrentDSC.ReDSCMap(point.X, point.Y);
                        MarkView.CreatingMeasure.AddAnchor(dsMouse.X, dsMouse.Y, "0");

                        CurrentDSC.DscMap(dsMouse);
                    }

                    //画图
                    MeasureTracePointList.Clear();
                    measureTrace.ClosePath();

                    // A trace ratio takes a second outline before it is complete.
                    if (measureTrace.IsCreateYet())
                    {
                        MarkView.CreatingMeasure = null;
                    }
                    MarkView?.Draw(MeasureCanvasView);
                }
            }
        }
        #endregion       

        /// <summary>
        /// Every guard returns before AddMark, so a refused mark is never added. The cardiac AI
        /// branch is awaited, and CreatingMeasure stays set while process runs, so any other
        /// CreatMark call returns early until it has finished.
        /// </summary>
        public override async Task CreatMark(USMark mark)
        {
            MarkView.SelectedAnnotate = null;
            //有正在定位的标注时无法添加新的标记
            if (MarkView.CreatingAnnotate != null || MarkView.CreatingArrow != null)
            {
                return;
            }
            //有正在定位的测量时无法添加新的标记
            if (MarkView.CreatingMeasure != null)
            {
                return;
            }
            // At most 4 measures per mark group; the fifth shows MaxMeasureCount.
            if (mark is USMeasure && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
            {
                MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            // A group holds one trace and one cardiac AI measure at most; a second request clears
            // creation and returns.
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace)
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }
            if (mark is USMeasureCardiacAIEF && MarkView.TheMarkGroup.ContainsMeasure(typeof(USMeasureCardiacAIEF)))
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }
            MarkView.AddMark(mark);
            if (mark is USMeasure measure)
            {
                // Clicking the result box removes the measure.
                measure.measureInfo.Click += RemoveCurrentMeasure;
                MarkView.CreatingMeasure = measure;
                MarkView.CurrentMeasureCanvas = MeasureCanvasView;
                MarkView.CreatingMeasure.SetAnchorBitmap();
                // The converter is reset to the frame on screen before its scale is read, so the
                // new measure's results use that frame's mm-per-pixel scale.
                CurrentDSC.ResetCurrentDSConverter(generalImage);
                double dscScale = CurrentDSC.M_dbScalePixel;
                MarkView.CreatingMeasure.SetScale(dscScale);
                if (measure is USMeasureCardiacAIEF measureCardiacAIEF)
                {
                    USDSCor dsc = CurrentDSC;
                    // The cardiac AI input is rendered at the canvas size; the measure crops its
                    // centred square, where it lays the mask at the canvas scale.
                    var imageOfMeasure = dsc.DscImage(generalImage)?.ToBitmapSource();
                    // Runs the analysis on the frame rendered at the canvas size; the measure
                    // needs no clicks, so creation ends after it is drawn and its volume is stored
                    // under the current image index with the frame's capture time.
                    await measureCardiacAIEF.process(imageOfMeasure);
                    measureCardiacAIEF.Draw(MeasureCanvasView);
                    this.CardiacAIEFView?.AddOrUpdateVolume(this.AiCanvas, this.CurrentImageIndex, measureCardiacAIEF.Volume, generalImage.TimeCap);
                    this.CardiacAIEFView?.Draw(this.AiCanvas);
                    MarkView.CreatingMeasure = null;
                }
            }
            else if (mark is USArrow arrow)
            {
                // The arrow waits in CreatingArrow; the next canvas press gives it its one anchor.
                arrow.CurrentMeasureCanvas = MeasureCanvasView;
                arrow.SetAnchorBitmap();
                arrow.AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingArrow = arrow;
            }
            else if (mark is USAnnotate)
            {
                (mark as USAnnotate).AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingAnnotate = (USAnnotate)mark;

                // If the pointer is below the viewer, for example over a menu, the system cursor
                // is moved up by that overflow times the screen scale. Example: height 700,
                // pointer at 760, scale 1.5 gives a move up of 90 screen pixels. If that would put
                // it at or above the screen top, Y is left as it is.
                SystemFunctions.SystemScreenPoint p;
                SystemFunctions.GetCursorPos(out p);
                var mouseViewport = Mouse.GetPosition(this);
                var y = mouseViewport.Y - this.ActualHeight;
                var wndHeight = this.ActualHeight;
                if (y > 0)
                {
                    var scales = SystemFunctions.GetScreenScaleFromVisual(this);
                    double currentLocationY = p.Y - (y * scales.Item2);
                    if (currentLocationY <= 0)
                    {
                        currentLocationY = p.Y;
                    }
                    SystemFunctions.SetCursorPos(p.X, (int)currentLocationY);
                }
            }
            // Whichever of the two is being created gets the canvas area it may be placed in.
            MarkView.CreatingAnnotate?.InitActiveArea(MeasureCanvasView);
            MarkView.CreatingMeasure?.InitActiveArea(MeasureCanvasView);
        }
        /// <summary>
        /// Removes the selected mark from the measure canvas.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            //删除标记
            RemoveSelected(MeasureCanvasView);
        }
        /// <summary>
        /// Sets the layout once the viewer has a size. The result box sits 200 px in from the right
        /// edge at a sixteenth of the height, e.g. left 800 and top 37.5 on a 1000x600 canvas. The
        /// move grid sits near the lower-right at seven-eighths of the viewer, and the two biopsy
        /// grids sit higher, using the move grid's size. The ruler is drawn without focus marks.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            USMeasureGroup.SetTopResultRect(new USRect((MeasureCanvasView.ActualWidth - 200), (MeasureCanvasView.ActualHeight / 16), 100, 73));
            Canvas.SetLeft(gridMoves, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight * 7 / 8 - 1.3 * gridMoves.Height);
            Canvas.SetLeft(InPlaneFivebuttonsGrid, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(InPlaneFivebuttonsGrid, this.ActualHeight * 7 / 8 - 2 * gridMoves.Height);
            Canvas.SetLeft(OutPlaneSevenbuttonsGrid, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(OutPlaneSevenbuttonsGrid, this.ActualHeight * 7 / 8 - 2 * gridMoves.Height);
            USScaleView.DrawScaleFocus(CanvasRuler, null, CurrentDSC.M_dbScalePixel, Brushes.White);
            // A frame that came in before layout is shown now; any exception from drawing it is
            // ignored, so loading goes on.
            if (NeedReloadImage)
            {
                NeedReloadImage = false;
                if (generalImage != null)
                {
                    try
                    {
                        SetRawImage(generalImage);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (MarkView != null)
            {
                if (MarkView.TheMarkGroup != null)
                {
                    MarkView?.Draw(MeasureCanvasView);
                }
            }
        }
        /// <summary>
        /// 长按左右移动测量边框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeasureMoveLongPressRelease(object sender, RoutedEventArgs e)
        {
            // Restores the long-press delay to 500 when the button is released, after the press
            // shortened it.
            var button = sender as LongPressButtonEx;
            if (button != null)
                button.LongPressTime = 500;
        }
        /// <summary>
        /// A long press moves the selected anchor one MeasureMoveTick in the direction named by the
        /// button's Tag, ignoring case; setting LongPressTime to 20 makes later repeats follow
        /// quickly. The stepped canvas position is converted with ReDSCMap and stored in the
        /// anchor's Dsc location.
        /// </summary>
        private void MeasureMoveLongPress(object sender, RoutedEventArgs e)
        {
            var button = sender as LongPressButtonEx;
            if (button != null)
            {
                string tag = button.Tag.ToString().ToLower();
                button.LongPressTime = 20;
                var anchor = MarkView.SelectedAnchor;
                if (anchor == null)
                    return;
                var x = anchor.positionX;
                var y = anchor.positionY;
                if (tag == "up")
                {
                    y -= MeasureMoveTick;
                }
                if (tag == "down")
                {
                    y += MeasureMoveTick;
                }
                if (tag == "left")
                {
                    x -= MeasureMoveTick;
                }
                if (tag == "right")
                {
                    x += MeasureMoveTick;
                }

                var positionX = anchor.positionX;
                var canvasWidth = MeasureCanvasView.ActualWidth;
                USModels.USPoint a = CurrentDSC.ReDSCMap(x, y);
                anchor.Location.DscX = a.X;
                anchor.Location.DscY = a.Y;
                MarkView?.Draw(MeasureCanvasView);
            }
        }

        /// <summary>
        /// Moves one step at once, then starts a timer that repeats the move. The first repeat
        /// comes after 200 ms, and MoveMeasure shortens the interval after that. The image name
        /// goes in the timer Tag; Handled stops the press from bubbling up as a normal mouse down.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var anchor = MarkView.SelectedAnchor;
            if (anchor == null)
                return;
            var name = ((Image)sender).Name.ToString();
            var x = anchor.positionX;
            var y = anchor.positionY;

            if (name == "btnUp")
            {
                y -= MeasureMoveTick;
            }
            if (name == "btnDown")
            {
                y += MeasureMoveTick;
            }
            if (name == "btnLeft")
            {
                x -= MeasureMoveTick;
            }
            if (name == "btnRight")
            {
                x += MeasureMoveTick;
            }
            USModels.USPoint a = CurrentDSC.ReDSCMap(x, y);
            anchor.Location.DscX = a.X;
            anchor.Location.DscY = a.Y;
            var positionX = anchor.positionX;
            var canvasWidth = MeasureCanvasView.ActualWidth;
            MarkView?.Draw(MeasureCanvasView);
            timerMoveMeasure = new DispatcherTimer();
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(200);
            timerMoveMeasure.Tag = name;
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();

            e.Handled = true;
        }

        /// <summary>
        /// Repeats the step named in the timer Tag; setting the interval to 1 ms makes the repeats
        /// run as fast as the dispatcher allows until a release, leave or touch-up stops the timer.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            var anchor = MarkView.SelectedAnchor;
            var x = anchor.positionX;
            var y = anchor.positionY;
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                y -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown")
            {
                y += MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
            {
                x -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight")
            {
                x += MeasureMoveTick;
            }
            USModels.USPoint a = CurrentDSC.ReDSCMap(x, y);
            anchor.Location.DscX = a.X;
            anchor.Location.DscY = a.Y;
            var positionX = anchor.positionX;
            var canvasWidth = MeasureCanvasView.ActualWidth;
            MarkView?.Draw(MeasureCanvasView);
        }

        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release, pointer leave and touch-up each stop the timer, so the anchor stops moving
            // however the press ends.
            if (timerMoveMeasure.IsEnabled)
                timerMoveMeasure.Stop();
        }

        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
                timerMoveMeasure.Stop();
        }

        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
                timerMoveMeasure.Stop();
        }

        /// <summary>
        /// Hides the measure move arrows and both biopsy button grids; the grids follow the Biopsy
        /// properties they are bound to in the constructor.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            HideMoveMeasureControls();
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }

        /// <summary>
        /// The angle stays between -80 and 0 in steps of 2 and wraps at the ends. Not reversed: -78
        /// goes to -80, which becomes 0. Reversed: 0 goes to 2, which becomes -80. Every change is
        /// stored under BIOPSY_IN_PLANE_ANGLE.
        /// </summary>
        private void InPlanebtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Biopsy.GetInstance().VerticalRevert)
            {
                // The compound assignment already writes the stepped value to Biopsy; the wrapped
                // value is written again below.
                var anglenew = Biopsy.GetInstance().InPlaneAngle += 2;
                if (anglenew > 0)
                {
                    anglenew = -80;
                }
                Biopsy.GetInstance().InPlaneAngle = anglenew;
            }
            else
            {
                int angle = (Biopsy.GetInstance().InPlaneAngle -= 2);
                if (angle <= -80)
                {
                    angle = 0;
                }
                Biopsy.GetInstance().InPlaneAngle = angle;
            }
            USPreferences.GetInstance().PutInt("BIOPSY_IN_PLANE_ANGLE", Biopsy.GetInstance().InPlaneAngle);
        }

        /// <summary>
        /// The mirror of the up button: the step direction is swapped, with the same wrap between
        /// -80 and 0.
        /// </summary>
        private void InPlanebtnDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Biopsy.GetInstance().VerticalRevert)
            {
                var angle = Biopsy.GetInstance().InPlaneAngle -= 2;
                if (angle <= -80)
                {
                    angle = 0;
                }
                Biopsy.GetInstance().InPlaneAngle = angle;
            }
            else
            {
                int anglenew = Biopsy.GetInstance().InPlaneAngle += 2;
                if (anglenew > 0)
                {
                    anglenew = -80;
                }
                Biopsy.GetInstance().InPlaneAngle = anglenew;
            }
            USPreferences.GetInstance().PutInt("BIOPSY_IN_PLANE_ANGLE", Biopsy.GetInstance().InPlaneAngle);
        }

        /// <summary>
        /// IsBiopsyR swaps the direction. The position moves in 0.5 steps between -60 and
        /// InPlaneMaxposition; the bound is checked before stepping, so a value off the 0.5 grid
        /// can pass it by less than one step.
        /// </summary>
        private void InPlanebtnLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().InPlanePosition < Biopsy.GetInstance().InPlaneMaxposition)
                {
                    Biopsy.GetInstance().InPlanePosition += 0.5;
                }
            }
            else
            {
                if (Biopsy.GetInstance().InPlanePosition > -60)
                {
                    Biopsy.GetInstance().InPlanePosition -= 0.5;
                }
            }
            USPreferences.GetInstance().PutDouble("BIOPSY_IN_PLANE_POSITION", Biopsy.GetInstance().InPlanePosition);
        }

        /// <summary>
        /// The mirror of the left button, with the same bounds and the same preference key.
        /// </summary>
        private void InPlanebtnRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().InPlanePosition > -60)
                {
                    Biopsy.GetInstance().InPlanePosition -= 0.5;
                }
            }
            else
            {
                if (Biopsy.GetInstance().InPlanePosition < Biopsy.GetInstance().InPlaneMaxposition)
                {
                    Biopsy.GetInstance().InPlanePosition += 0.5;
                }
            }
            USPreferences.GetInstance().PutDouble("BIOPSY_IN_PLANE_POSITION", Biopsy.GetInstance().InPlanePosition);
        }

        /// <summary>
        /// Shrinks OutPlaneDSCRadius by 0.5 with a floor of 1, e.g. 1.2 becomes 0.7, which is
        /// raised to 1.
        /// </summary>
        private void OutPlaneAnglePbtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double position = Biopsy.GetInstance().OutPlaneDSCRadius - 0.5;
            if (position < 1)
            {
                position = 1;
            }
            Biopsy.GetInstance().OutPlaneDSCRadius = position;
            USPreferences.GetInstance().PutDouble("BIOPSY_OUT_PLANE_RADIUS", Biopsy.GetInstance().OutPlaneDSCRadius);
        }

        /// <summary>
        /// Grows the radius by 0.5 with a ceiling of 10.
        /// </summary>
        private void OutPlaneAngleNbtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double position = Biopsy.GetInstance().OutPlaneDSCRadius + 0.5;
            if (position > 10)
            {
                position = 10;
            }
            Biopsy.GetInstance().OutPlaneDSCRadius = position;
            USPreferences.GetInstance().PutDouble("BIOPSY_OUT_PLANE_RADIUS", Biopsy.GetInstance().OutPlaneDSCRadius);
        }

        /// <summary>
        /// IsRevert swaps the direction. The position stays between 0 and the depth of the last
        /// enhanced frame, e.g. depth 40 and position 39.8 gives 40.3, clamped to 40.
        /// </summary>
        private void OutPlanebtnUp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (USViewer.IsRevert)
            {
                var position = Biopsy.GetInstance().OutPlanePosition + 0.5;
                if (position > USViewer.imagedepth)
                {
                    position = USViewer.imagedepth;
                }
                Biopsy.GetInstance().OutPlanePosition = position;
            }
            else
            {
                double position = Biopsy.GetInstance().OutPlanePosition - 0.5;
                if (position < 0)
                {
                    position = 0;
                }
                Biopsy.GetInstance().OutPlanePosition = position;
            }
            USPreferences.GetInstance().PutDouble("BIOPSY_OUT_PLANE_POSITION", Biopsy.GetInstance().OutPlanePosition);
        }

        /// <summary>
        /// The mirror of the up button, with the same range from 0 to the image depth.
        /// </summary>
        private void OutPlanebtnDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (USViewer.IsRevert)
            {
                var position = Biopsy.GetInstance().OutPlanePosition - 0.5;
                if (position < 0)
                {
                    position = 0;
                }
                Biopsy.GetInstance().OutPlanePosition = position;
            }
            else
            {
                double position = Biopsy.GetInstance().OutPlanePosition + 0.5;
                if (position > USViewer.imagedepth)
                {
                    position = USViewer.imagedepth;
                }
                Biopsy.GetInstance().OutPlanePosition = position;
            }
            USPreferences.GetInstance().PutDouble("BIOPSY_OUT_PLANE_POSITION", Biopsy.GetInstance().OutPlanePosition);
        }

        /// <summary>
        /// The left position moves in 0.5 steps between -10 and 10, checked before stepping;
        /// IsBiopsyR swaps the direction.
        /// </summary>
        private void OutPlanebtnLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition < 10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition += 0.5;
                }
            }
            else
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition > -10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition -= 0.5;
                }
            }
            USPreferences.GetInstance().PutDouble("BIOPSY_OUT_PLANE_LEFT_POSITION", Biopsy.GetInstance().OutPlaneLeftPosition);
        }

        private void OutPlanebtnRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition > -10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition -= 0.5;
                }
            }
            else
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition < 10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition += 0.5;
                }
            }
            USPreferences.GetInstance().PutDouble("BIOPSY_OUT_PLANE_LEFT_POSITION", Biopsy.GetInstance().OutPlaneLeftPosition);
        }

        /// <summary>
        /// The pressed image's name tells Biopsy which value to adjust; the mouse-up, leave and
        /// touch-up handlers below all end the adjustment.
        /// </summary>
        private void AdjustBiopsy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var button = (Image)sender;
            Biopsy.GetInstance().StartAdjustBiopsy(button.Name.ToString());
        }

        private void AdjustBiopsy_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Biopsy.GetInstance().StopAdjustBiopsy();
        }

        private void AdjustBiopsy_MouseLeave(object sender, MouseEventArgs e)
        {
            Biopsy.GetInstance().StopAdjustBiopsy();
        }

        private void AdjustBiopsy_TouchUp(object sender, TouchEventArgs e)
        {
            Biopsy.GetInstance().StopAdjustBiopsy();
        }
        /// <summary>
        /// Hides the move arrows when the pointer leaves the image.
        /// </summary>
        private void UltrasoundView_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMoveMeasureControls();
        }
        /// <summary>
        /// Works only when the scale has changed since the last call. It maps the scan origin to
        /// the canvas and places GreenPoint 35 px to its left, but never left of 40; e.g. origin x
        /// 60 gives 25, raised to 40, and x 200 gives 165.
        /// </summary>
        void UpdateMarkPoint(USDSCor dscor)
        {
            if (LastDscor_M_dbScalePixel != dscor.M_dbScalePixel)
            {
                LastDscor_M_dbScalePixel = dscor.M_dbScalePixel;
                var gl = dscor.DscMap(new USModels.USPoint(0, 0));
                gl.X = gl.X - 35;
                if (gl.X < 40)
                {
                    gl.X = 40;
                }
                gl.Y = gl.Y + 15;
                Canvas.SetLeft(GreenPoint, gl.X);

            }
        }

        /// <summary>
        /// Resizes the conversion targets for the new canvas: the BM converter gets the full width
        /// and 60% of the height (1000x700 gives 1000x420), the general viewer converter the full
        /// size. In live mode it stops there, and the next frame is drawn at the new size.
        /// </summary>
        private void USViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var dscor = USDSCor.GetInstance();
            var imgViewerWidth = (int)MeasureCanvasView.ActualWidth;
            var imgViewerHeight = (int)(MeasureCanvasView.ActualHeight * 0.6);
            dscor.SetDscorDictionarySize(NKDscKeys.BM_DSCOR,
                new System.Drawing.Size(imgViewerWidth, imgViewerHeight));

            #region 通用浏览器
            var w = MeasureCanvasView.ActualWidth;
            var h = MeasureCanvasView.ActualHeight;
            CurrentDSC.SetDscorDictionarySize(NKDscKeys.GENERAL_VIEWER_DSCOR,
                            new System.Drawing.Size((int)w, (int)h));
            USMeasureGroup.SetTopResultRect(new USRect((MeasureCanvasView.ActualWidth - 200), (MeasureCanvasView.ActualHeight / 16), 100, 73));
            if (IsLive)
            {
                return;
            }

            if (generalImage == null)
            {
                return;
            }
            var dsCor = USDSCor.GetInstance();
            // Adding 0.5 before the int cast rounds the positive size to the nearest pixel, e.g.
            // 799.6 gives 800.
            int cw = (int)(MeasureCanvasView.ActualWidth + 0.5);
            int ch = (int)(MeasureCanvasView.ActualHeight + 0.5);
            dsCor.SetDestSize(cw, ch);
            imageView.Source = dsCor.DscImage(generalImage)?.ToBitmapSource();
            // The stored frame is treated as an enhanced image for its focus list, and the ruler
            // is redrawn at the new scale.
            USScaleView.DrawScaleFocus(CanvasRuler, ((EVRELIOEnhanceImage)generalImage).FocusList(), dsCor.M_dbScalePixel, Brushes.White);
            if (MarkView != null && !IsLive)
            {
                MarkView?.Draw(MeasureCanvasView);
            }
            // Runs after the image is converted at the new size, so the green point uses the new
            // scale.
            UpdateMarkPoint(dsCor);
            #endregion
        }
        private void BtnVisible_Click_1(object sender, RoutedEventArgs e)
        {
            // btnVisible_Click does not read its arguments, so passing nulls is enough.
            btnVisible_Click(null, null);
        }
        double rotateAngle = 0;
        /// <summary>
        /// Each click turns needleframe a further 90 degrees about its centre, cycling 0, 90, 180,
        /// 270 and back to 0.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RotateTransform rotate = new RotateTransform();
            rotateAngle += 90;
            if (rotateAngle >= 360)
            {
                rotateAngle = 0;
            }
            rotate.Angle = rotateAngle;
            // Point of center to rotate Needleframe
            rotate.CenterX = needleframe.ActualWidth / 2;
            rotate.CenterY = needleframe.ActualHeight / 2;
            this.needleframe.RenderTransform = rotate;
        }

        private void NeedleParams_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void FLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
