namespace USModels
{
	/// <summary>
	/// 发送给驱动的面板参数结构体，也许本质上应该是一种结构体数组
	/// </summary>
	public class ControlPanel
	{
		/**
		*@brief 一次性写入数组，目前100%空置中。
		*@note 该数组将会逐渐回收
		*		
		*/
		public int[] panelInfo;

	}
}
