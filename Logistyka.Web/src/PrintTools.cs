/*
 * Converts millimetres to truncated hundredths of an inch: 10 mm gives 39.
 */
namespace Logistyka.Web
{
	public class PrintTools
	{
		public static float BarWidth;
		public static int MmToHInch(int mm)
		{
			return (int) (mm * 100 / 25.4);
		}
	}
}
