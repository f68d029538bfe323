/// <summary>
/// Hashes a string by starting at 5381 and, for each char, multiplying by 33 and adding the char
/// code.
/// </summary>
public class WeldetroStringUtil {

	public static int Hash(string str)
	{
		int hash = 5381;
		for (int i=0; i<str.Length; ++i)
			hash = ((hash << 5) + hash) + str[i];
		return hash;
	}

}
