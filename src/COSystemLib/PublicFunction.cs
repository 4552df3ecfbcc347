/*
 * Conversion helpers: copying a Hashtable into a ParameterList unchanged, and reading a value as
 * an int with null and DBNull both read as 0.
 */
using System;
using System.Collections;

namespace COSystemLib
{
	/// <summary>
	/// 公用函数
	/// </summary>
	public class PublicFunction
	{
		/// <summary>
		/// 散列表转为参数列表，键和值不做转换
		/// </summary>
		public static ParameterList Hashtable2PlNoTrans(Hashtable ht)
		{
			ParameterList pl = new ParameterList();
			foreach(DictionaryEntry de in ht)
			{
				pl.Add(de.Key, de.Value);
			}
			return pl;
		}

		/// <summary>
		/// 空值转为0，否则转为整数
		/// </summary>
		public static int CNullToInt(object o)
		{
			if(o == null || o == DBNull.Value)
			{
				return 0;
			}
			return Convert.ToInt32(o);
		}
	}
}
