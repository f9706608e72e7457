using System.Collections;
using Microsoft.Office.Interop.SmartTag;

namespace ZenleZa.GT.SmartDocs
{
	/// <summary>
	/// Właściwości formantu zapisywane przez wywołania Populate...; przechowuje zapisane wartości.
	/// </summary>
	public class SmartDocProperties : ISmartDocProperties
	{
		public readonly Hashtable Values = new Hashtable();

		public void Write(string Key, string Value)
		{
			Values[Key] = Value;
		}
	}
}
