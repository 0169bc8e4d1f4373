/*
 * Joins the items of any enumerable with a separator between neighbors; an empty sequence gives an
 * empty string.
 */
using System.Text;
using System.Collections;

public class StringUtils {
	public static string Join(string separator, IEnumerable stringEnumerable) {
		StringBuilder result = new StringBuilder();
		bool firstJoined = true;
		foreach (string str in stringEnumerable) {
			if (firstJoined) {
				firstJoined = false;
			} else {
				result.Append(separator);
			}
			result.Append(str);
		}
		return result.ToString();
	}
}
