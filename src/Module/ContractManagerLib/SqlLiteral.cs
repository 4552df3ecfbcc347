/*
 * Rewrites an array of SQL literals in place as parameter names and returns their values:
 * {"'a''b'", "null", "0.5"} becomes {@V0, @V1, @V2} holding a'b, DBNull and 0.5m. Numbers parse in
 * the invariant culture; any other text throws, leaving earlier entries already rewritten.
 */
using System;
using System.Globalization;
using COSystemLib;

namespace ContractManagerLib
{
	/// <summary>
	/// 把调用方以SQL常量传入的值改为SQL参数
	/// </summary>
	internal class SqlLiteral
	{
		/// <summary>
		/// 把Value中的每个SQL常量换成参数名@V0、@V1…，返回各参数的值：
		/// 'xxx'为引号内的文字（''为一个'），null为空值，数字为其数值；其余不是常量，抛出异常
		/// </summary>
		public static ParameterList ToParameterList(string[] Value)
		{
			ParameterList pl = new ParameterList();
			for (int i = 0;i<Value.Length;i++)
			{
				string sValue = Value[i].Trim();
				decimal dValue;
				if (sValue.Length>=2&&sValue.StartsWith("'")&&sValue.EndsWith("'"))
					pl["@V"+i] = sValue.Substring(1,sValue.Length-2).Replace("''","'");
				else if (sValue.ToLower()=="null")
					pl["@V"+i] = DBNull.Value;
				else if (decimal.TryParse(sValue,NumberStyles.Float,CultureInfo.InvariantCulture,out dValue))
					pl["@V"+i] = dValue;
				else
					throw new Exception("不是SQL常量：" + sValue);
				Value[i] = "@V"+i;
			}
			return pl;
		}
	}
}
