namespace pelriVio.UtilsMirror.General
{
	/// <summary>
	/// Debug output of the library (shown by an attached debugger, in debug builds only); callers
	/// write only while their debug switch is on.
	/// </summary>
	public class LinDebug
	{
		public static void writeLine( string sText )
		{
			System.Diagnostics.Debug.WriteLine( sText );
		}

		public static void writeLine( string sText, string sValue )
		{
			writeLine( sText + " " + sValue );
		}
	}
}
