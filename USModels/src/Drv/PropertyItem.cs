namespace USModels.Drv
{
	/// <summary>
	/// One probe property: its current value and the range it may take.
	/// </summary>
	public class PropertyItem
	{
		public int Value;
		public int Min;
		public int Max;
	}
}
