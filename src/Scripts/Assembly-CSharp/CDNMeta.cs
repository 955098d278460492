/*
 * Holds a listing's links and downloaded content, and parses listing JSON whose top-level values
 * are objects with "url" and "crc32".
 */
using System.Collections.Generic;

public class CDNMeta
{
	private const string URL_KEY = "url";

	private const string CRC32_KEY = "crc32";

	public List<CDNMetaDataLink> serverFileLinks;

	public List<CDNMetaContent> resultContent;

	/// <summary>
	/// Returns null for empty text or a non-object result, and skips entries whose value is not an
	/// object. For example, {"A":{"url":"u","crc32":"7"}} gives one link named A with crc32 7. A
	/// crc32 that does not parse becomes 0. A missing key makes the indexer throw.
	/// </summary>
	public static List<CDNMetaDataLink> ParseMetaFileLinksFromServer(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		Dictionary<string, object> dictionary = JSONUtils.Deserialize<Dictionary<string, object>>(text);
		if (dictionary == null)
		{
			return null;
		}
		List<CDNMetaDataLink> list = new List<CDNMetaDataLink>();
		foreach (KeyValuePair<string, object> item in dictionary)
		{
			Dictionary<string, object> dictionary2 = item.Value as Dictionary<string, object>;
			if (dictionary2 != null)
			{
				string key = item.Key;
				string url = dictionary2["url"].ToString();
				uint result = 0u;
				uint.TryParse(dictionary2["crc32"].ToString(), out result);
				list.Add(new CDNMetaDataLink(key, url, result));
			}
		}
		return list;
	}
}
