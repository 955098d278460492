/*
 * Syncs the "Common" group, caching each file under the Common subfolder by its meta key.
 * GetCommonAsString reads a cached file back as UTF-8 text from a resources-style path.
 */
using System;
using SocialProtocol;
using UnityEngine;

public class CDNManagerCommon : CDNManagerBase
{
	private const string RESOURCE_DIR_COMMON = "DB";

	public const string STATIC_TAG = "Common";

	public string[] commonConfigNames = new string[2] { "GlobalParams", "CarTuning" };

	public override string dataTag
	{
		get
		{
			return "Common";
		}
	}

	protected override string GetMetaPath()
	{
		return Protocol.GetProtocol().cdnMetaCommonPath;
	}

	protected override string GetLocalPathName(CDNMetaDataLink serverLink)
	{
		return CDNPath.GetPersistentDirPathForFile(dataTag, serverLink.name);
	}

	/// <summary>
	/// Replace removes every "DB/" in the string, not only a leading one. For example,
	/// "DB/GlobalParams" becomes "GlobalParams" and maps to &lt;cache&gt;/Common/GlobalParams.
	/// </summary>
	private static byte[] GetCommonAsBytesByResourcePath(string dataTag, string resourcesPath)
	{
		string prefix = RESOURCE_DIR_COMMON + "/";
		string fileName = resourcesPath.Replace(prefix, string.Empty);
		string persistentDirPathForFile = CDNPath.GetPersistentDirPathForFile(dataTag, fileName);
		byte[] asBytes = CDNController.GetAsBytes(persistentDirPathForFile);
		return asBytes;
	}

	public static string GetCommonAsString(string resourcesPath)
	{
		try
		{
			byte[] commonAsBytesByResourcePath = GetCommonAsBytesByResourcePath("Common", resourcesPath);
			string stringUTF = CDNUtils.GetStringUTF8(commonAsBytesByResourcePath);
			return stringUTF;
		}
		catch (Exception)
		{
			// Any failure gives an empty string, so callers cannot tell a missing file from an
			// empty one.
			return string.Empty;
		}
	}
}
