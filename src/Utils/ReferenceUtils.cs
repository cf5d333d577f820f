/*
 * Swaps two variables in place through ref parameters, using one temporary.
 */
namespace Assets.Code.Utils {

	public static class ReferenceUtils {

		public static void Swap<T>( ref T left, ref T right ) {
			var temp = left;
			left = right;
			right = temp;
		}
	}
}
