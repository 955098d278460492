/// <summary>
/// Pairs a local destination path with downloaded bytes that are waiting to be written.
/// </summary>
public class CDNMetaContent
{
	public string fileName;

	public byte[] bytes;

	public CDNMetaContent(string fileName, byte[] bytes)
	{
		this.fileName = fileName;
		this.bytes = bytes;
	}
}
