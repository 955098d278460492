using System.IO;
using UnityEngine;

public static class CDNPath
{
	public const string PERSISTENT_PATH = "/config";

	public const string SEPARATOR = "/";

	public static string GetPersistentCacheDir(string subFolder)
	{
		string text = GetPersistentDirPathWithVersion() + "/" + subFolder;
		return text;
	}

	/// <summary>
	/// Strips ".json" and ".xml" anywhere in the name, then appends the optional extension. For
	/// example, ("Stages", "Tutorial.json") gives .../config/&lt;version&gt;/Stages/Tutorial. The
	/// subfolder itself is not created here.
	/// </summary>
	public static string GetPersistentDirPathForFile(string subFolder, string fileName, string extension = null)
	{
		fileName = fileName.Replace(".json", string.Empty).Replace(".xml", string.Empty);
		string text = GetPersistentDirPathWithVersion() + "/" + subFolder + "/" + fileName;
		if (extension != null)
		{
			text += extension;
		}
		return text;
	}

	public static void GetOrCreatePath(string path)
	{
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
	}

	public static string GetPersistentDirPath()
	{
		string text = Application.persistentDataPath + "/config";
		GetOrCreatePath(text);
		return text;
	}

	public static string GetPersistentDirPathWithVersion()
	{
		string text = GetPersistentDirPath();
		text = text + "/" + GameVersion.versionAsString;
		GetOrCreatePath(text);
		return text;
	}
}
