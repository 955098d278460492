/*
 * Tries every configured config server in parallel and hands the first one that answers with data
 * back to the Protocol, through a singleton component that survives scene loads. Initialize starts
 * a coroutine that sends one GET per entry of Protocol.CONFIG_PATHES, one per frame. The success
 * and fail callbacks share two counters: m_serverChecked counts answered requests, and
 * m_successConnectedServeIndex records the first server that returned bytes. The coroutine polls
 * these until a winner exists or all servers have answered, then calls OnInitializeSuccess with
 * the index and response text, or calls OnInitializeError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SocialProtocol;

public class ProtocolConnection : MonoBehaviour {
	static private ProtocolConnection s_instance;

	private int                 m_serverChecked 					= 0;
	private int                 m_successConnectedServeIndex 		= -1;
	private string				m_connectedResult					= null;

	/// <summary>
	/// Adding the component runs its Awake at once, which assigns s_instance before it is returned
	/// here.
	/// </summary>
	static public ProtocolConnection Get() {
		if (s_instance == null) {
			new GameObject("ProtocolConnection", typeof(ProtocolConnection));
		}

		return s_instance;
	}

	static public void Clear() {
		if (s_instance) {
			Destroy(s_instance.gameObject);
		}
	}

	private void Awake() {
		s_instance = this.InitInstance(s_instance);
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy() {
		s_instance = this.ReleaseInstance(s_instance);
	}

	public void Initialize(Protocol protocol, string subPath) {
		StartCoroutine(ProtocolInitialize(protocol, subPath));
	}

	private IEnumerator ProtocolInitialize(Protocol protocol, string subPath) {
		// The counters are reset so a repeated Initialize starts fresh; m_connectedResult is
		// instead cleared after each success.
		this.m_serverChecked = 0;
		this.m_successConnectedServeIndex = -1;

		for (int i = 0, count = Protocol.CONFIG_PATHES.Length; i < count; ++i) {
			this.InitConnectionToConfigServer(protocol, i, subPath);
			yield return null;
		}

		// Polls every 0.2 s of real time, so a zero time scale doesn't stall it; with three paths
		// and two failures answered, it keeps waiting until the third answers or a success
		// appears.
		while (m_serverChecked < Protocol.CONFIG_PATHES.Length) {
			if (this.m_successConnectedServeIndex != -1 ) {
				break; // success
			}

			yield return new WaitForSecondsRealtime(0.2f);
		}

		if (this.m_successConnectedServeIndex == -1 ) {
			protocol.OnInitializeError();
		} else {
			protocol.OnInitializeSuccess(m_successConnectedServeIndex, m_connectedResult);
			m_connectedResult = null;
		}
	}

	private void InitConnectionToConfigServer(Protocol protocol, int configIndex, string subPath) {
		var configPath = Protocol.CONFIG_PATHES[configIndex];
		var serverName = Protocol.GetServerNameFromPath(configPath);

		var connectionToConfigPath = configPath + subPath;

		protocol.SendGet(connectionToConfigPath,
			onNext: (www) => { this.OnConnectToServerSuccess(configIndex, www, serverName); },
			onError: (exception) => { this.OnConnectToServerFail(configIndex, exception, serverName); },
			form: null
		);
	}

	private void OnConnectToServerSuccess(int configIndex, WWW www, string serverName) {
		// A null, errored or empty response is routed to the fail path, so it advances
		// m_serverChecked but can never win.
		if (www == null || !string.IsNullOrEmpty(www.error) || www.bytesDownloaded == 0) {
			this.OnConnectToServerFail(configIndex, new Exception("Error www"), serverName);
			return;
		}

		if (s_instance == null) {
			www.Dispose();
			return;
		}

		++m_serverChecked;

		// Only the first successful server is kept; later successes are counted and otherwise
		// ignored.
		if (this.m_successConnectedServeIndex != -1) {
			return;
		}

		this.m_successConnectedServeIndex = configIndex;
		m_connectedResult = www.text;
		www.Dispose();
	}

	private void OnConnectToServerFail(int configIndex, Exception exception, string serverName) {
		if (s_instance == null) {
			return;
		}

		++m_serverChecked;
	}
}
