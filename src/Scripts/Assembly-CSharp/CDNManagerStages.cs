/*
 * Syncs the "Stages" group and maps a stage resource path to its cached file.
 */
using SocialProtocol;
using UnityEngine;

public class CDNManagerStages : CDNManagerBase
{
	public const string STATIC_TAG = "Stages";

	public string[] stagesConfigPaths = new string[5] { "Highway_01", "Highway_02", "Highway_New_S1", "Highway_Stage", "Tutorial" };

	public override string dataTag
	{
		get
		{
			return "Stages";
		}
	}

	protected override string GetMetaPath()
	{
		return Protocol.GetProtocol().cdnMetaStagesPath;
	}

	protected override string GetLocalPathName(CDNMetaDataLink serverLink)
	{
		return CDNPath.GetPersistentDirPathForFile(dataTag, serverLink.name);
	}

	/// <summary>
	/// Slashes and spaces become underscores, so "Levels/Highway 01" is read from
	/// Stages/Levels_Highway_01; meta keys must use this flattened form.
	/// </summary>
	public static byte[] GetStageAsBytesByResourcePath(string resourcesPath)
	{
		string text = resourcesPath.Replace("/", "_").Replace(" ", "_");
		string persistentDirPathForFile = CDNPath.GetPersistentDirPathForFile("Stages", text);
		byte[] asBytes = CDNController.GetAsBytes(persistentDirPathForFile);
		return asBytes;
	}
}
