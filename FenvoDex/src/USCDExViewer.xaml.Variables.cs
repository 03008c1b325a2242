/*
 * Holds the viewer's shared state: the last PW frame, the cached gate geometry, the PW parameters
 * that decide when the scale is redrawn, mouse-drag state shared by several handler groups, and
 * the lime overlay shapes that are created once and then only moved.
 */
using TorriLin.OldUSKit;
using FenvoDex.USMeasures;
using FenvoDex.USViewers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace FenvoDex
{
    /// <summary>
    /// USCDExViewer.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class USCDExViewer : USViewer
    {
        /// <summary>
        /// Raw image grid used to clamp gate dragging in MovePoint_MouseMove: line indexes 0..127
        /// and samples 10..502.
        /// </summary>
        int lineCount = 128;
        int sampleCount = 512;

        int PreviewPWSteer = -1;

        int PreviewPRF = -1;

        int PreviewPWGain = -1;

        int PreviewBGain = -1;

        int PreviewVolume = -1;

        int PreviewZoom = -1;


        private System.Windows.Point SelectedPoint;
        private Point mousePointColor;

        /// <summary>
        /// 轨迹
        /// </summary>
        private Point lastPosition;

        private Point startPoint;

        private System.Windows.Point slidestartPoint;
        private bool isSliding;

        /// <summary>
        /// Last PW frame from SetRawImage; null until then, and the size and angle code return
        /// early on null.
        /// </summary>
        private SUSPWExImage PWImage;

        private double oldScale;

        /// <summary>
        /// Scratch buffer; UpdateCount reallocates it to 512 × lineCount × 4 bytes whenever index 0
        /// is shown.
        /// </summary>
        private byte[] rectangelimage = new byte[1024 * 256];

        /// <summary>
        /// Steer in degrees for the current frame, copied from rawPW.steerDegree by
        /// DrawContainerLine and subtracted from measured angles.
        /// </summary>
        int steer;

        int angle;

        private int CurrentImageIndex;

        private int SelectedLine;

        public delegate void AddBloodDiameterDelegate();

        public AddBloodDiameterDelegate AddBloodDiameterEventHandler;

        public delegate void PWExLineMovedDelegate();

        public PWExLineMovedDelegate OnPWExLineMovedEventHandler;

        private List<System.Windows.Point> pointList = new List<System.Windows.Point>();

        /// <summary>
        /// Restarted on each switch to colour mode; the PW switch waits until it passes 1500 ms.
        /// </summary>
        System.Diagnostics.Stopwatch ColorModeStopwatch = new System.Diagnostics.Stopwatch();

        double oldFocus = -1;

        Image FirstPoint = new Image();
        Image SecondPoint = new Image();

        /// <summary>
        /// The CanvasLineImage handlers index entries 0 to 5, so six lines must be present before
        /// they run.
        /// </summary>
        List<Line> lines = new List<Line>();

        Line MoveLineUp = new Line()
        {
            Stroke = Brushes.Lime,
            StrokeThickness = 1,
        };

        Line MoveLineDown = new Line()
        {
            Stroke = Brushes.Lime,
            StrokeThickness = 1,
        };

        /// <summary>
        /// Short ticks across the line at the gate's start and end, moved by DrawContainerLine and
        /// MovePoint_MouseMove.
        /// </summary>
        Line containerLineUp = new Line()
        {
            Stroke = Brushes.Lime,
            StrokeThickness = 1,

        };

        Line containerLineDown = new Line()
        {
            Stroke = Brushes.Lime,
            StrokeThickness = 1,

        };

        Line angleLine = new Line()
        {
            Stroke = Brushes.Lime,
            StrokeThickness = 1,
        };

        /// <summary>
        /// Gate position cached by DrawContainerLine and reused when UpdateCorrectingAngle redraws
        /// the angle line.
        /// </summary>
        private int linePos;
        private int sampleStart;
        private int sampleEnd;

        private byte[] lastColorExData = null;

        /// <summary>
        /// Last sizes seen by IsByteArrayEqual; a change makes it report a mismatch.
        /// </summary>
        private double lastWidth, lastHeight;

        private byte[] lastPWExData = null;

        /// <summary>
        /// 是否前段预览谐波
        /// </summary>
        private bool? PreviewHarmonic = null;

        /// <summary>
        /// PW parameters of the last drawn scale; DrawWaveTick redraws only when one differs or
        /// forceReload is set.
        /// </summary>
        int old_BaseLineIndex = 2, old_rawPW_PRF = -1, old_rawPW_angle = -1;
        double old_rawPW_f0 = -1;

        /// <summary>
        /// Set by both path_MouseDown and CanvasLineImage_MouseDown, so the two drag groups share
        /// this flag.
        /// </summary>
        private bool IsMouseDown = false;
        private bool MovePointIsMouseDown = false;
        private Point mousePoint;
        private Point MovePointmousePoint;
        /// <summary>
        /// Element being dragged; each mouse-down handler overwrites it with its sender.
        /// </summary>
        private object mouseCtrl;

        public EVRELIOColorExImage colorExImage;

        /// <summary>
        /// Single outline shape reused by DrawPath, which replaces its Data and adds it to a canvas
        /// only once.
        /// </summary>
        System.Windows.Shapes.Path path = new System.Windows.Shapes.Path 
        { 
            Stroke = System.Windows.Media.Brushes.Lime, 
            StrokeThickness = 2, 
            Fill = System.Windows.Media.Brushes.Transparent 
        };

        protected int nSteer;

        /// <summary>
        /// Probe gate values captured at mouse-down; drag offsets are added to these, not to the
        /// probe's current values.
        /// </summary>
        protected int nLinePos;

        protected int nStartPoint;

        protected int nVolume;

        /// <summary>
        /// Colour box bounds from the last colour frame, set in PutColorImage.
        /// </summary>
        double colorLineStart = 0;
        double colorLineEnd = 0;
        double colorSampleStart = 0;
        double colorSampleEnd = 0;

        System.Windows.Shapes.Rectangle rectangle1 = new System.Windows.Shapes.Rectangle();

        System.Windows.Shapes.Rectangle rectangle2 = new System.Windows.Shapes.Rectangle();

        Image rectangle3 = new Image() { Source = new BitmapImage(new System.Uri("/Resources/ResizeMark.png", System.UriKind.Relative)) };

        System.Windows.Shapes.Rectangle rectangle4 = new System.Windows.Shapes.Rectangle();

        /// <summary>
        /// Replaced by a new timer on each nudge-button press; the release handlers stop whichever
        /// timer this holds.
        /// </summary>
        DispatcherTimer timerMoveMeasure = new DispatcherTimer();
    }
}
