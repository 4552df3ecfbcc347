using System.Collections;

namespace COSystemLib
{
	/// <summary>
	/// 参数列表：参数名对应参数值
	/// </summary>
	public class ParameterList : Hashtable
	{
	}
}
