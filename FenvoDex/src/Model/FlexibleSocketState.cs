/*
 * Plain mutable record of a socket's probe type byte, an inserted flag and an insert-support flag,
 * with no logic.
 */
namespace FenvoDex.Model
{
    internal class FlexibleSocketState
    {
        public byte SocketProbeType
        {
            set;
            get;
        }
        public bool Inserted
        {
            set;
            get;
        }
        public bool IsSupportInsertProbe
        {
            get;
            set;
        }
    }
}
