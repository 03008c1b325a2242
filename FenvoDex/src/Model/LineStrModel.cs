/*
 * Pairs a WPF Line shape with a needle width and a destination name, all set once by the
 * constructor and reassignable afterwards.
 */
namespace FenvoDex.Model
{
   internal class LineStrModel
    {
        /// <summary>
        /// Stores the arguments as given, without null or range checks.
        /// </summary>
        public LineStrModel(System.Windows.Shapes.Line line, double needlewidth, string myname) {
            this.Line = line;
            this.NeedleWidth = needlewidth;
            this.DestName = myname;
        }
        public System.Windows.Shapes.Line Line
        {
            get;
            set;
        }
        public double NeedleWidth
        {
            get;
            set;
        }
        public string DestName
        {
            get;
            set;
        }
    }
}
