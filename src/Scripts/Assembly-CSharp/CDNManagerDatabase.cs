/*
 * Syncs the "Database" group. ApplyDownloadedContent then overwrites each ScriptableObject in the
 * container with the JSON cached under that object's name.
 */
using SocialProtocol;
using UnityEngine;

public class CDNManagerDatabase : CDNManagerBase
{
	public const string STATIC_TAG = "Database";

	public SOContainer mivatroDBContainer;

	public override string dataTag
	{
		get
		{
			return "Database";
		}
	}

	public ScriptableObject[] databaseConfigObjects
	{
		get
		{
			return mivatroDBContainer.array;
		}
	}

	protected override string GetMetaPath()
	{
		return Protocol.GetProtocol().cdnMetaDatabasePath;
	}

	protected override string GetLocalPathName(CDNMetaDataLink serverLink)
	{
		return CDNPath.GetPersistentDirPathForFile(dataTag, serverLink.name);
	}

	private void Start()
	{
	}

	/// <summary>
	/// Skips null entries and files that are missing or empty.
	/// </summary>
	public override void ApplyDownloadedContent()
	{
		ScriptableObject[] array = databaseConfigObjects;
		foreach (ScriptableObject scriptableObject in array)
		{
			if (!(scriptableObject == null))
			{
				// The asset name goes through the same mapping as a meta key, so downloaded data
				// is found only when the meta key matches the asset name.
				string persistentDirPathForFile = CDNPath.GetPersistentDirPathForFile(dataTag, scriptableObject.name);
				string text = CDNController.LoadFromFile(persistentDirPathForFile);
				if (!text.IsNullOrEmtpy())
				{
					try
					{
						// JSON errors are swallowed so that one bad file does not stop the rest.
						JsonUtility.FromJsonOverwrite(text, scriptableObject);
					}
					catch
					{
					}
				}
			}
		}
	}
}
