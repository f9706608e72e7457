namespace ZenleZa.GT.Configuration
{
	/// <summary>
	/// Stałe systemu ZenleZa GT.
	/// </summary>
	public class Consts
	{
		/// <summary>
		/// Identyfikatory uprawnień (uzup_UprawId w pd_UzytkUpraw) dla CfgManager.SetRequiredRights.
		/// </summary>
		public enum RightsGT
		{
			AtWybRaportu = 2001,
			AtImportE = 2002,
			AtEDOK = 2003,
			AtWysylEmail = 2004,
			AtEksportXML = 2005
		}
	}
}
