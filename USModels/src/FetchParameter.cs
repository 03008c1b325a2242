namespace USModels
{
	public class FetchParameter
	{
		/**
		*@brief 快速调节参数（增益、聚焦、灵敏度）
		*@note 不需要重新启动超声
		*		
		*/
		public QuickDriverParameters quickDriverParameters;
	}



}
