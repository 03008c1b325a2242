/*
 * USB probe base adding a frame wait helper, an FPGA angle code lookup and a PW compounder switch
 * that is off by default.
 */
namespace TorriLin.OldUSKit
{
	public class EVRELIOUsbProbe : EVRELIOColorExProbe
	{
        public EVRELIOUsbProbe(string ssid) : base(ssid)
        {
        }

        protected int CalculateWaitTime(float fps)
        {
            // Truncates the result: 30 fps gives 33 ms.
            return (int)(1000 / fps);
        }

        public virtual byte getFPGAAngleIndex(int index)
        {
            byte[] fpgaIndex = new byte[] { 0x00, 0x01, 0x03 };
            // Indices 0, 1 and 2 map to codes 0x00, 0x01 and 0x03; any other index gives 0x00.
            if (index >= 0 && index <= 2)
            {
                return fpgaIndex[index];
            }
            return 0x00;
        }

        //USB新动态架构的pw自适应compound功能的针对性处理接口
        public virtual bool isCompounderEnabledInPWMode()
        {
            return false;
        }
    }
}
