using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvoDex.Controls
{
    /// <summary>
    /// Extended Grid control
    /// Render grid border option
    /// </summary>
    public class USGrid : Grid
    {
        #region Dependency Properties Declaration
        public static DependencyProperty ShowGridBordersProperty = DependencyProperty.Register("ShowGridBorders", typeof(bool), typeof(USGrid), new PropertyMetadata(new PropertyChangedCallback(ShowGridBordersChanged)));
        public static DependencyProperty GridBorderPenProperty = DependencyProperty.Register("GridBorderPen", typeof(Pen), typeof(USGrid), new PropertyMetadata(new PropertyChangedCallback(GridBorderPenChanged)));
        #endregion
        #region Dependency & CLR Properties
        /// <summary>
        /// Gets or sets a value indicating whether show borders of grid
        /// </summary>
        /// <returns>
        /// True if show borders of this extended grid; otherwise, false. 
        /// The default value is false.
        /// </returns>
        public bool ShowGridBorders
        {
            get { return (bool)GetValue(ShowGridBordersProperty); }
            set { SetValue(ShowGridBordersProperty, value); }
        }

        /// <summary>
        /// Gets of sets pen which renders borders of this extended grid
        /// </summary>
        /// <value>
        /// The pen which renders borders of this extended grid.
        /// The default value is Pen(Brushes.Gray, 0.1).
        /// </value>
        public Pen GridBorderPen
        {
            get { return (Pen)GetValue(GridBorderPenProperty); }
            set { SetValue(GridBorderPenProperty, value); }
        }

        #endregion

        /// <summary>
        /// Renderer which renders borders of this extend grid
        /// </summary>
        private GridBordersRenderer _gridBordersRenderer;

        /// <summary>
        /// Gets the number of visual child elements within this extended grid.
        /// </summary>
        /// <returns>The number of visual child elements for this extended grid element.</returns>
        protected override int VisualChildrenCount
        {
            // Adds one extra visual child for the border renderer so WPF walks it during rendering
            // and hit testing.
            get { return base.VisualChildrenCount + (_gridBordersRenderer != null ? 1 : 0); }
        }

        /// <summary>
        /// Overrides <see cref="M:System.Windows.Media.Visual.GetVisualChild(System.Int32)"/>, and returns a child at the specified index from a collection of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>
        /// The requested child element. This should not return null; 
        /// if the provided index is out of range, an exception is thrown.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            // The border renderer is always the last child, at the index just past the Grid's own
            // children, so it draws over the cells.
            if (index == base.VisualChildrenCount)
            {
                if (_gridBordersRenderer == null)
                {
                    throw new ArgumentOutOfRangeException("index", index, "超出索引范围");
                }
                return _gridBordersRenderer;
            }
            return base.GetVisualChild(index);
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="arrangeSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // The renderer is created or removed during arrange, so a change to ShowGridBorders
            // only shows after a layout pass; the callback below invalidates visuals but not
            // arrange.
            Size result = base.ArrangeOverride(arrangeSize);
            GridBordersRenderer gridBordersRenderer = EnsureGridBordersRenderer();
            if (gridBordersRenderer != null)
            {
                // Borders are redrawn on every arrange, using the row and column offsets the base
                // arrange just computed.
                gridBordersRenderer.UpdateRenderBounds(result);
            }
            return result;
        }

        /// <summary>
        /// Ensures render of border of this extended grid
        /// </summary>
        /// <returns></returns>
        private GridBordersRenderer EnsureGridBordersRenderer()
        {
            // If need to show borders of this extended grid but there is no renderer 
            // Then create renderer
            if (ShowGridBorders && _gridBordersRenderer == null)
            {
                _gridBordersRenderer = new GridBordersRenderer();
                // A null GridBorderPen here makes the renderer fall back to its default gray 0.1
                // pen.
                _gridBordersRenderer.BorderPen = GridBorderPen;
                AddVisualChild(_gridBordersRenderer);
            }
            // If need not to show borders of this extended grid but there is a renderer 
            // Then destroy renderer
            if (!ShowGridBorders && _gridBordersRenderer != null)
            {
                RemoveVisualChild(_gridBordersRenderer);
                _gridBordersRenderer = null;
            }
            return _gridBordersRenderer;
        }

        /*
         * Static method: property changed callback of dependency property ShowGridBorders
         */
        private static void ShowGridBordersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid element = d as Grid;
            element.InvalidateVisual();
        }

        /*
         * Static method: property changed callback of dependency property GridBorderPen
         */
        private static void GridBorderPenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            USGrid element = d as USGrid;
            // Before the renderer exists the new pen is not stored here; it is read from the
            // property when the renderer is created.
            if (element._gridBordersRenderer != null)
            {
                element._gridBordersRenderer.BorderPen = (Pen)e.NewValue;
                element.InvalidateVisual();
            }
        }

        /// <summary>
        /// Renderer which renders borders of extended grid
        /// </summary>
        class GridBordersRenderer : DrawingVisual
        {
            private Pen borderPenField;
            /// <summary>
            /// Gets of sets pen which renders borders of this GridBordersRenderer
            /// </summary>
            /// <value>
            /// The pen which renders borders of this GridBordersRenderer.
            /// The default value is Pen(Brushes.Gray, 0.1).
            /// </value>
            public Pen BorderPen
            {
                get
                {
                    if (borderPenField == null)
                    {
                        // Square caps extend each line by half the pen width, so lines meet the
                        // frame corners without gaps.
                        borderPenField = new Pen(Brushes.Gray, 0.1);
                        borderPenField.StartLineCap = PenLineCap.Square;
                        borderPenField.EndLineCap = PenLineCap.Square;
                    }
                    return borderPenField;
                }
                set { borderPenField = value; }
            }

            /// <summary>
            /// Updates render bounds of this extended grid
            /// </summary>
            /// <param name="boundsSize">New size of bounds of this extended grid</param>
            public void UpdateRenderBounds(Size boundsSize)
            {
                // RenderOpen replaces the previous drawing, so an early return below leaves the
                // renderer empty instead of showing stale borders.
                using (DrawingContext drawingContext = RenderOpen())
                {
                    USGrid parentGrid = VisualTreeHelper.GetParent(this) as USGrid;
                    if (parentGrid == null) return;
                    if (!parentGrid.ShowGridBorders) return;
                    DefinitionBase[] definitionsU = DefinitionsU(parentGrid);
                    // Starts at 1 because the first column's offset is 0 and is covered by the
                    // outer rectangle.
                    for (int i = 1; i < definitionsU.Length; i++)
                    {
                        double finalOffset = FinalOffset(definitionsU[i]);
                        DrawGridLine(drawingContext, finalOffset, 0, finalOffset, boundsSize.Height);
                    }
                    DefinitionBase[] definitionsV = DefinitionsV(parentGrid);
                    for (int j = 1; j < definitionsV.Length; j++)
                    {
                        double finalOffset2 = FinalOffset(definitionsV[j]);
                        DrawGridLine(drawingContext, 0, finalOffset2, boundsSize.Width, finalOffset2);
                    }
                    // Rect.Parse reads the last two values as width and height, which here equal
                    // the bounds because the origin is 0,0.
                    DrawGridRectangle(drawingContext, 0, 0, boundsSize.Width, boundsSize.Height);
                }
            }

            /// <summary>
            /// Draws a grid line
            /// </summary>
            /// <param name="drawingContext">Drawing context requesting to draw the line</param>
            /// <param name="startX">X coordinate of start of the line</param>
            /// <param name="startY">Y coordinate of start of the line</param>
            /// <param name="endX">X coordinate o start of the line</param>
            /// <param name="endY">Y coordinate of end of the line</param>
            private void DrawGridLine(DrawingContext drawingContext, double startX, double startY, double endX, double endY)
            {
                Point start = new Point(startX, startY);
                Point end = new Point(endX, endY);
                drawingContext.DrawLine(BorderPen, start, end);
            }

            private void DrawGridRectangle(DrawingContext drawingContext, double startX, double startY, double endX, double endY)
            {
                // String formatting and parsing use the invariant culture, so fractional sizes
                // parse the same on every system.
                Rect rectangle = Rect.Parse(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", startX, startY, endX, endY));
                drawingContext.DrawRectangle(null, BorderPen, rectangle);
            }

            /// <summary>
            /// Gets DefinitionsU by reflection since this property is internal
            /// </summary>
            /// <param name="grid">Grid which DefinitionsU is retrieved from</param>
            /// <returns>Value of DefinitionU</returns>
            private DefinitionBase[] DefinitionsU(Grid grid)
            {
                // These internal WPF members are read by reflection, so they depend on the
                // framework's internal names and throw if those are absent.
                return (DefinitionBase[])typeof(Grid).InvokeMember("DefinitionsU", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, grid, null);
            }

            /// <summary>
            /// Gets DefinitionsV by reflection since this property is internal
            /// </summary>
            /// <param name="grid">Grid which DefinitionsV is retrieved from</param>
            /// <returns>Value of DefinitionV</returns>
            private DefinitionBase[] DefinitionsV(Grid grid)
            {
                return (DefinitionBase[])typeof(Grid).InvokeMember("DefinitionsV", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, grid, null);
            }

            /// <summary>
            /// Gets FinalOffset by reflection since this property is internal
            /// </summary>
            /// <param name="definition">Definition which FinalOffset is retrieved from</param>
            /// <returns>Value of FinalOffset</returns>
            private double FinalOffset(DefinitionBase definition)
            {
                return (double)definition.GetType().InvokeMember("FinalOffset", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, definition, null);
            }
        }
    }
}
