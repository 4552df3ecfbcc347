namespace COSystemLib
{
	/// <summary>
	/// 数据库操作的返回结果
	/// </summary>
	public class ReturnCode
	{
		/// <summary>
		/// 影响的行数；出错时为-1
		/// </summary>
		public int Code;

		/// <summary>
		/// 出错时的信息
		/// </summary>
		public string Summary;
	}
}
