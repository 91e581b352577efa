// Stand-in for the outside library SimpleCharTestLib: character tests on half-width ASCII only.
namespace SimpleCharTestLib
{
	public class SimpleCharTest
	{
		public static bool IsDigit(char c)
		{
			return c >= '0' && c <= '9';
		}

		public static bool IsAlphaOrDigit(char c)
		{
			return IsDigit(c) || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
		}
	}
}
