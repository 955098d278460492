/*
 * Runs the startup content update and then loads the next scene. Start launches a coroutine that
 * cleans the persistent directory, waits for the Protocol connection, runs each manager's
 * UpdateCoroutine in array order, has every manager apply its downloaded content, then clears
 * state and loads nextScene asynchronously. Errors are not thrown onward; OnException stores them
 * in a static field, and each update stage checks that field and skips the remaining stages.
 * Content is still applied and the scene still loads after an error. Static helpers read and write
 * cache files as compressed, then XOR-encrypted, bytes with the key copied in Awake, and a text
 * counter shows the percentage of logic steps reached.
 */
using System;
using System.Collections;
using System.IO;
using DamienG.Security.Cryptography;
using SocialProtocol;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CDNController : MonoBehaviour
{
	/// <summary>
	/// Static copy of cryptoKey taken in Awake. The static file helpers use the key of the
	/// controller that woke last, and they depend on an Awake having run first.
	/// </summary>
	private static int s_cryptoKey;

	public static AppLandscapeType currentLandscape = AppLandscapeType.RELEASE;

	[Header("Crypto")]
	public int cryptoKey;

	public CDNManagerBase[] managers;

	private static Text m_cdnCounter;

	private const int MAX_LOGIC_STEPS = 18;

	/// <summary>
	/// Raised only by OnNextLogicStep and never reset in this class, so the count carries over
	/// across controller instances.
	/// </summary>
	private static int m_logicStep;

	[Header("Next Scene")]
	public string nextScene = "Start";

	[Header("Only Editor")]
	public bool loadNextScene = true;

	/// <summary>
	/// Holds the latest non-null exception given to OnException. The update stages poll it to stop
	/// early, and Clear resets it before the next scene loads.
	/// </summary>
	private static Exception resultException;

	private void Awake()
	{
		s_cryptoKey = cryptoKey;
		InitCDNLandscapeCode();
		InitCDNCounter();
	}

	private void InitCDNLandscapeCode()
	{
		currentLandscape = AppLandscapeType.RELEASE;
		currentLandscape = AppLandscapeType.RELEASE;
	}

	private void InitCDNCounter()
	{
		GameObject gameObject = GameObject.Find("CDNCounter");
		if (gameObject != null)
		{
			m_cdnCounter = gameObject.GetComponent<Text>();
		}
	}

	private void ReleaseCDNCounter()
	{
		if (m_cdnCounter != null)
		{
			m_cdnCounter.enabled = false;
			m_cdnCounter = null;
		}
	}

	public static void OnNextLogicStep()
	{
		m_logicStep++;
		UpdateCDNCounter();
	}

	private static void UpdateCDNCounter()
	{
		if (m_cdnCounter != null)
		{
			m_cdnCounter.enabled = true;
			// The literal 18 repeats MAX_LOGIC_STEPS, so changing the constant alone does not
			// change the shown percentage.
			m_cdnCounter.text = $"{UIUtils.CalcPercent(m_logicStep, 18)}%";
		}
	}

	private void Start()
	{
		Initialize();
	}

	public static bool IsNoCDN()
	{
		return false;
	}

	private void Initialize()
	{
		Debug.Log("[CDN] Version: " + GameVersion.platformAndVersionAsString + " Landscape: " + currentLandscape);
		loadNextScene = true;
		UpdateCDNCounter();
		StartCoroutine(InitializeCDNUpdateCoroutine());
	}

	private IEnumerator InitializeCDNUpdateCoroutine()
	{
		// Each bare yield waits one frame between stages. ApplyDownloadedContent and LoadNextScene
		// run even when an update stage has recorded an exception.
		yield return null;
		yield return StartCoroutine(CDNsUpdateCoroutine());
		yield return null;
		ApplyDownloadedContent();
		yield return null;
		LoadNextScene();
	}

	private void ApplyDownloadedContent()
	{
		for (int i = 0; i < managers.Length; i++)
		{
			managers[i].ApplyDownloadedContent();
		}
	}

	private IEnumerator WaitProtocolInitialization()
	{
		Protocol protocol = Protocol.GetProtocol();
		// Polls once per frame while connecting. An offline result is recorded rather than thrown,
		// which makes CDNsUpdateCoroutine skip every manager.
		while (protocol.IsConnectingInProgress())
		{
			yield return null;
		}
		if (!protocol.IsOnline())
		{
			OnException(new Exception("Protocol not initialized or offline"));
		}
	}

	private IEnumerator CDNsUpdateCoroutine()
	{
		// The cleanup runs synchronously, before the protocol wait and before any manager updates.
		RemoveOldSaves();
		if (resultException != null)
		{
			yield break;
		}
		yield return StartCoroutine(WaitProtocolInitialization());
		if (resultException != null)
		{
			yield break;
		}
		CDNManagerBase[] array = managers;
		foreach (CDNManagerBase cdn in array)
		{
			// Managers update strictly one after another; an exception recorded by one of them
			// stops the rest.
			yield return StartCoroutine(cdn.UpdateCoroutine());
			if (resultException != null)
			{
				break;
			}
		}
	}

	public static void OnException(Exception e)
	{
		// A null argument is ignored, so it cannot wipe an earlier error, while a later non-null
		// error replaces the earlier one.
		if (e != null)
		{
			resultException = e;
		}
	}

	/// <summary>
	/// Resets the static error so a later controller starts clean, then lets each non-null manager
	/// clear its own state.
	/// </summary>
	private void Clear()
	{
		if (resultException != null)
		{
			resultException = null;
		}
		if (managers != null)
		{
			CDNManagerBase[] array = managers;
			foreach (CDNManagerBase cDNManagerBase in array)
			{
				if (cDNManagerBase != null)
				{
					cDNManagerBase.Clear();
				}
			}
		}
	}

	private void LoadNextScene()
	{
		Clear();
		SceneManager.LoadSceneAsync(nextScene);
	}

	private void OnDestroy()
	{
		ReleaseCDNCounter();
	}

	public static string LoadFromFile(string path)
	{
		byte[] bytes = LoadBytesFromFile(path);
		return CDNUtils.GetString(bytes);
	}

	/// <summary>
	/// Undoes SaveBytesToFile in reverse order, decrypting and then decompressing. An empty file
	/// skips both steps and returns the empty array.
	/// </summary>
	public static byte[] LoadBytesFromFile(string path)
	{
		byte[] array = FileUtils.LoadBytesFromFile(path);
		if (array.Length > 0)
		{
			array = CDNCrypt.DecryptToBytes(array, s_cryptoKey);
		}
		if (array.Length > 0)
		{
			array = CDNUtils.Decompress(array);
		}
		return array;
	}

	public static void SaveBytesToFile(string path, byte[] bytes)
	{
		// Compresses, then encrypts with s_cryptoKey. LoadBytesFromFile must undo these in the
		// opposite order with the same key.
		if (bytes.Length > 0)
		{
			bytes = CDNUtils.Compress(bytes);
		}
		if (bytes.Length > 0)
		{
			bytes = CDNCrypt.EncryptToBytes(bytes, s_cryptoKey);
		}
		FileUtils.SaveToFile(path, bytes);
	}

	public static void SaveToFile(string path, string text)
	{
		// Null or empty text writes nothing, so any existing file stays as it was.
		if (!string.IsNullOrEmpty(text))
		{
			byte[] bytes = CDNUtils.GetBytes(text);
			SaveBytesToFile(path, bytes);
		}
	}

	public static byte[] GetAsBytes(string path)
	{
		return LoadBytesFromFile(path);
	}

	public static uint CalcCRC32(byte[] bytes)
	{
		// Null input gives 0 instead of throwing.
		if (bytes != null)
		{
			return Crc32.Compute(bytes);
		}
		return 0u;
	}

	public static void Reset()
	{
		RemoveAllSaves();
		Debug.LogWarning("[CDN] Local cache deleted from persistent path! Relaunch the game!");
	}

	private static void RemoveOldSaves()
	{
		try
		{
			string persistentDirPath = CDNPath.GetPersistentDirPath();
			string persistentDirPathWithVersion = CDNPath.GetPersistentDirPathWithVersion();
			// A failure here is stored through OnException, which then makes CDNsUpdateCoroutine
			// stop before the protocol wait.
			FileUtils.ClearDirectory(persistentDirPath, persistentDirPathWithVersion);
		}
		catch (Exception e)
		{
			OnException(e);
		}
	}

	public static void RemoveAllSaves()
	{
		try
		{
			string persistentDirPath = CDNPath.GetPersistentDirPath();
			// Deletes the whole persistent directory recursively. A failure, such as a missing
			// directory, is recorded through OnException rather than thrown.
			Directory.Delete(persistentDirPath, recursive: true);
		}
		catch (Exception e)
		{
			OnException(e);
		}
	}
}
