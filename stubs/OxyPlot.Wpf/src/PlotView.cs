// Stands for OxyPlot.Wpf's PlotView (OxyPlot.Wpf is not served; OxyPlot.Core is): a WPF Control
// that shows an OxyPlot PlotModel. Setting Model attaches this view to it, so the model's
// InvalidatePlot updates it and redraws here. Drawing goes through DrawingContextRenderContext.
// No mouse or keyboard handling, tracker or zoom rectangle.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        private PlotModel model;

        public PlotModel Model
        {
            get => model;
            set
            {
                if (model == value)
                {
                    return;
                }
                ((IPlotModel)model)?.AttachPlotView(null);
                model = value;
                ((IPlotModel)model)?.AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public PlotModel ActualModel => model;

        Model IView.ActualModel => model;

        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>Updates the model on the calling thread and redraws on the UI thread.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (model == null)
            {
                return;
            }
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Update(updateData);
            }
            if (Dispatcher.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                Dispatcher.BeginInvoke(new System.Action(InvalidateVisual));
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect bounds = new Rect(RenderSize);
            if (Background != null)
            {
                drawingContext.DrawRectangle(Background, null, bounds);
            }
            if (model == null || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Render(new DrawingContextRenderContext(drawingContext, this), new OxyRect(0, 0, bounds.Width, bounds.Height));
            }
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }
    }
}
