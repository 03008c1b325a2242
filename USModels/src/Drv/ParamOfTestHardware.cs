/*
 * Carries one hardware test request: channel, test mode and duration.
 */
namespace USModels.Drv
{
    public class ParamOfTestHardware
    {
        public byte Channel;//0-3
        public byte Mode;//测试模式
        public ushort Time;//测试时间，单位s
    }
}
