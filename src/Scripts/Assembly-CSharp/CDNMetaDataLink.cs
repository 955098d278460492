/// <summary>
/// One listing entry: its key name, download url and expected CRC32, plus sync state filled in
/// later.
/// </summary>
public class CDNMetaDataLink
{
	public string name;

	public string url;

	public uint crc32;

	public string localPath;

	/// <summary>
	/// Defaults to false, and a false value means the file is not downloaded.
	/// </summary>
	public bool needUpdate;

	public CDNMetaDataLink(string name, string url, uint crc32)
	{
		this.name = name;
		this.url = url;
		this.crc32 = crc32;
	}

	public override string ToString()
	{
		return string.Format("{0}: crc32 = {1}, url = {2}", name, crc32, url);
	}
}
