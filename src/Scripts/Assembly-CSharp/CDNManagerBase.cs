/*
 * Syncs one tagged group of files from a CDN into a local cache folder. UpdateCoroutine runs the
 * steps in order: load and parse the meta listing, mark each link whose local file's CRC32 differs
 * from the listed value, download those with up to three requests in flight, write the results to
 * disk, then delete cached files that no link names. Protocol callbacks update the shared fields
 * m_waitingProtocol, m_curDownloadCount and m_resultException, which the coroutines poll once per
 * frame. A recorded exception ends the run at the next check. Subclasses supply the tag, the meta
 * path and the local path for each link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using SocialProtocol;
using UniRx;
using UnityEngine;

public abstract class CDNManagerBase : MonoBehaviour
{
	/// <summary>
	/// Names the cache subfolder and appears in log messages.
	/// </summary>
	public abstract string dataTag { get; }

	/// <summary>
	/// Matches the 0.1 second slice that IsOperationTimeLimitOver checks.
	/// </summary>
	private const float MAX_TIME_DELTA = 0.1f;

	/// <summary>
	/// Matches the in-flight limit of 3 used in DownloadMetaLinksContent.
	/// </summary>
	private const int MAX_DOWNLOAD_SIMULTANEOUSLY = 3;

	/// <summary>
	/// Stays null until a listing parses or a 404 produces an empty listing; Clear resets it.
	/// </summary>
	protected CDNMeta m_meta;

	/// <summary>
	/// Holds the latest recorded exception; once it is set, IsError returns true.
	/// </summary>
	protected Exception m_resultException;

	/// <summary>
	/// True while the meta request is pending; each of the three Protocol callbacks clears it,
	/// which ends the polling loop.
	/// </summary>
	private bool m_waitingProtocol;

	/// <summary>
	/// Requests sent but not yet answered; it is raised before each send and lowered in both the
	/// success and the failure callback.
	/// </summary>
	private int m_curDownloadCount;

	private float m_timeLimit;

	protected abstract string GetMetaPath();

	/// <summary>
	/// The returned path must lie inside GetLocalCacheFolder, otherwise the link is logged and
	/// never downloaded.
	/// </summary>
	protected abstract string GetLocalPathName(CDNMetaDataLink serverLink);

	protected void OnException(Exception e)
	{
		m_resultException = e;
		CDNController.OnException(e);
	}

	protected bool IsError()
	{
		return m_resultException != null;
	}

	protected void OnNextLogicStep()
	{
		CDNController.OnNextLogicStep();
	}

	/// <summary>
	/// Each step runs as a nested coroutine and is awaited to completion; OnNextLogicStep is
	/// reported before each step and once after the last.
	/// </summary>
	public IEnumerator UpdateCoroutine()
	{
		OnNextLogicStep();
		yield return StartCoroutine(LoadMetaFromServer());
		// m_meta stays null after a meta error, an initialize error or an unparseable listing, so
		// later steps would have nothing to work on.
		if (m_meta == null)
		{
			yield break;
		}
		OnNextLogicStep();
		yield return StartCoroutine(PrepareListToDownloadFromServer());
		if (IsError())
		{
			yield break;
		}
		OnNextLogicStep();
		yield return StartCoroutine(DownloadMetaLinksContent());
		if (IsError())
		{
			yield break;
		}
		OnNextLogicStep();
		yield return StartCoroutine(SaveDownloadedFromServerFiles());
		if (IsError())
		{
			yield break;
		}
		OnNextLogicStep();
		yield return StartCoroutine(DeleteOldLocalFiles());
		OnNextLogicStep();
		LogResult();
	}

	private void LogResult()
	{
		if (m_meta != null)
		{
			int linksCount = m_meta.serverFileLinks.Count;
			int contentCount = m_meta.resultContent.Count;
		}
	}

	protected string GetLocalCacheFolder()
	{
		return CDNPath.GetPersistentCacheDir(dataTag);
	}

	/// <summary>
	/// Waits one frame, sends the request, then polls m_waitingProtocol each frame until a callback
	/// clears it.
	/// </summary>
	protected IEnumerator LoadMetaFromServer()
	{
		yield return null;
		m_waitingProtocol = true;
		Protocol.GetProtocol().GetCDNMetaFile(GetMetaPath(), delegate(WWW www)
		{
			OnLoadedMeta(www);
		}, delegate(Exception e)
		{
			OnErrorLoadMeta(e);
		}, OnInitializeError);
		while (m_waitingProtocol)
		{
			yield return null;
		}
	}

	private void OnLoadedMeta(WWW www)
	{
		m_waitingProtocol = false;
		// A null result, from empty or non-object text, leaves m_meta null and ends
		// UpdateCoroutine.
		List<CDNMetaDataLink> list = CDNMeta.ParseMetaFileLinksFromServer(www.text);
		if (list != null)
		{
			m_meta = new CDNMeta();
			m_meta.serverFileLinks = list;
		}
	}

	private void OnErrorLoadMeta(Exception e)
	{
		m_waitingProtocol = false;
		// A 404 counts as an empty listing rather than an error, so the run continues and
		// DeleteOldLocalFiles removes every file directly in the cache folder.
		if (!IsNofFoundException(e))
		{
			global::Trace.LogErrorFormat("CDN[{0}/{1}] Meta Load Error: {2}", Protocol.landscape, dataTag, e);
			OnException(e);
		}
		else
		{
			m_meta = new CDNMeta();
			m_meta.serverFileLinks = new List<CDNMetaDataLink>();
		}
	}

	private static bool IsNofFoundException(Exception e)
	{
		WWWErrorException ex = e as WWWErrorException;
		if (ex != null)
		{
			// A response is also required, so failures without an HTTP status are treated as real
			// errors.
			return ex.HasResponse && ex.StatusCode == HttpStatusCode.NotFound;
		}
		return false;
	}

	/// <summary>
	/// Clears the wait flag and logs without recording an exception; m_meta stays null, so
	/// UpdateCoroutine stops at its meta check.
	/// </summary>
	public void OnInitializeError()
	{
		m_waitingProtocol = false;
		global::Trace.LogErrorFormat("CDN[{0}/{1}] Meta Protocol Initialize Error!", Protocol.landscape, dataTag);
	}

	/// <summary>
	/// For each link, resolves its local path, then sets needUpdate when the CRC32 of the local
	/// bytes differs from the listed crc32. For example, a local CRC of 1234 against a listed 1234
	/// gives false, and nothing is downloaded.
	/// </summary>
	protected IEnumerator PrepareListToDownloadFromServer()
	{
		InitOperationTimeLimit();
		string cacheFolder = GetLocalCacheFolder();
		for (int i = 0; i < m_meta.serverFileLinks.Count; i++)
		{
			CDNMetaDataLink serverLink = m_meta.serverFileLinks[i];
			string localPath = GetLocalPathName(serverLink);
			if (IsPathInsideFolder(localPath, cacheFolder))
			{
				byte[] asBytes = CDNController.GetAsBytes(localPath);
				uint crc32 = CDNController.CalcCRC32(asBytes);
				serverLink.needUpdate = crc32 != serverLink.crc32;
			}
			else
			{
				global::Trace.LogErrorFormat("CDN[{0}/{1}] Invalid file name in meta: {2}", Protocol.landscape, dataTag, serverLink.name);
				// Rejected paths keep needUpdate false, so they are never fetched or written.
				serverLink.needUpdate = false;
			}
			// localPath is stored even for rejected links, and DeleteOldLocalFiles later matches
			// cached files against it.
			serverLink.localPath = localPath;
			if (IsOperationTimeLimitOver())
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Both paths are resolved to absolute form, and the folder gets exactly one trailing
	/// separator, so ".../Common" does not match ".../CommonX/a". The length check rejects the
	/// folder itself. For example, folder "/p/Common" with path "/p/Common/../x" resolves to "/p/x"
	/// and returns false. The comparison is ordinal, so it is case-sensitive.
	/// </summary>
	private static bool IsPathInsideFolder(string path, string folder)
	{
		if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(folder))
		{
			return false;
		}
		try
		{
			string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(root, StringComparison.Ordinal) && fullPath.Length > root.Length;
		}
		catch (Exception)
		{
			// Any failure to resolve a path counts as outside the folder.
			return false;
		}
	}

	/// <summary>
	/// Sends one request per link that needs an update, pauses while three are in flight, then
	/// waits for every callback to return. Content is appended in the order responses arrive.
	/// </summary>
	protected IEnumerator DownloadMetaLinksContent()
	{
		m_curDownloadCount = 0;
		m_meta.resultContent = new List<CDNMetaContent>();
		for (int i = 0; i < m_meta.serverFileLinks.Count; i++)
		{
			CDNMetaDataLink serverLink = m_meta.serverFileLinks[i];
			if (string.IsNullOrEmpty(serverLink.localPath) || !serverLink.needUpdate)
			{
				continue;
			}
			m_curDownloadCount++;
			Protocol.GetProtocol().SendGetCDNMetaDataContent(serverLink.url, delegate(WWW www)
			{
				OnMetaContentLoadingSuccess(www, serverLink);
			}, delegate(Exception e)
			{
				OnMetaContentLoadingFail(e, serverLink);
			}, null);
			while (m_curDownloadCount >= 3)
			{
				yield return null;
			}
			// Stops after an error without waiting for requests already sent.
			if (IsError())
			{
				yield break;
			}
		}
		while (m_curDownloadCount > 0)
		{
			yield return null;
		}
	}

	private void OnMetaContentLoadingSuccess(WWW www, CDNMetaDataLink metaLink)
	{
		m_curDownloadCount--;
		// A missing link, response or body is recorded as a failure.
		if (metaLink == null || www == null || www.bytes == null)
		{
			OnException(new Exception("Error loading content for link: " + ((metaLink != null) ? metaLink.url : "null")));
		}
		else
		{
			// Keyed by the link's localPath, which SaveToFile uses as the destination.
			m_meta.resultContent.Add(new CDNMetaContent(metaLink.localPath, www.bytes));
		}
	}

	private void OnMetaContentLoadingFail(Exception e, CDNMetaDataLink metaLink)
	{
		m_curDownloadCount--;
		OnException(e);
	}

	protected void InitOperationTimeLimit()
	{
		m_timeLimit = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Returns true and starts a new slice once more than 0.1 s of real time has passed. For
	/// example, a slice started at 5.00 and checked at 5.12 returns true and restarts at 5.12.
	/// </summary>
	protected bool IsOperationTimeLimitOver()
	{
		float elapsed = Time.realtimeSinceStartup - m_timeLimit;
		if (elapsed > 0.1f)
		{
			InitOperationTimeLimit();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Creates the cache folder only when something was downloaded; a failed write is recorded, but
	/// the remaining files are still written.
	/// </summary>
	protected IEnumerator SaveDownloadedFromServerFiles()
	{
		if (m_meta.resultContent.Count == 0)
		{
			yield break;
		}
		CDNPath.GetOrCreatePath(GetLocalCacheFolder());
		InitOperationTimeLimit();
		for (int i = 0; i < m_meta.resultContent.Count; i++)
		{
			CDNMetaContent rc = m_meta.resultContent[i];
			SaveToFile(rc);
			if (IsOperationTimeLimitOver())
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Ignores null content; write exceptions are recorded instead of thrown.
	/// </summary>
	public void SaveToFile(CDNMetaContent content)
	{
		try
		{
			if (content != null)
			{
				string fileName = content.fileName;
				CDNController.SaveBytesToFile(fileName, content.bytes);
			}
		}
		catch (Exception e)
		{
			OnException(e);
		}
	}

	/// <summary>
	/// Lists only files directly in the folder, and returns an empty array when the folder does not
	/// exist.
	/// </summary>
	protected string[] GetLocaFilesList()
	{
		string localCacheFolder = GetLocalCacheFolder();
		if (Directory.Exists(localCacheFolder))
		{
			string[] files = Directory.GetFiles(localCacheFolder);
			return files;
		}
		return new string[0];
	}

	/// <summary>
	/// Normalizes every link path first so it compares equal to the normalized path of a cached
	/// file, then deletes each cached file that no link names.
	/// </summary>
	protected IEnumerator DeleteOldLocalFiles()
	{
		string[] filesPaths = GetLocaFilesList();
		for (int i = 0; i < m_meta.serverFileLinks.Count; i++)
		{
			CDNMetaDataLink link = m_meta.serverFileLinks[i];
			link.localPath = FileUtils.NormalizePath(link.localPath, true);
		}
		InitOperationTimeLimit();
		for (int j = 0; j < filesPaths.Length; j++)
		{
			string path = filesPaths[j];
			string normalizedPath = FileUtils.NormalizePath(path, true);
			// Scans the whole link list once per cached file.
			if (m_meta.serverFileLinks.FindIndex((CDNMetaDataLink l) => l.localPath == normalizedPath) == -1 && FileUtils.Exist(path))
			{
				FileUtils.Delete(path);
			}
			if (IsOperationTimeLimitOver())
			{
				yield return null;
			}
		}
	}

	public virtual void Clear()
	{
		m_meta = null;
	}

	/// <summary>
	/// The base version does nothing; subclasses load the cached files into runtime objects.
	/// </summary>
	public virtual void ApplyDownloadedContent()
	{
	}
}
