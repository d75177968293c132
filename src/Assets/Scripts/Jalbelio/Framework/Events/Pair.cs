/*
 * A mutable pair holding two values of any two types.
 */
namespace Jalbelio.Utils
{
	public class Pair<A, B>
	{
		public A First { get; set; }
		public B Second { get; set; }

		public Pair(A first, B second)
		{
			First = first;
			Second = second;
		}
	}
}
