/*
 * Draws one landscape mesh through a command buffer that runs after opaque geometry and before the
 * forward transparent pass. UpdateCommandBuffer rebuilds the buffer from the data and colours. A
 * Camera.onPreRender hook attaches the buffer to tagged cameras that clear to the skybox and
 * remembers those cameras so OnDisable can detach it. When more than one instance is active,
 * OnEnable logs an error and skips subscribing.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode, DisallowMultipleComponent]
public class Landscape : MonoBehaviour
{
	private const string CommandBufferName = "Landscape";

	private const CameraEvent CameraEvent = UnityEngine.Rendering.CameraEvent.BeforeForwardAlpha;

	[SerializeField] private LandscapeData m_data;
	[SerializeField] private Color         m_color     = Color.white;
	[SerializeField] private Color         m_fogColor  = new Color(1, 1, 1, 0);
	/// <summary>
	/// Only cameras carrying one of these tags receive the buffer.
	/// </summary>
	[SerializeField] private string[]      m_tags      = {"MainCamera"};

	private List<Camera>         m_cams = new List<Camera>();
	private CommandBuffer        m_commandBuffer;
	private MaterialPropertyBlock m_materialPropertyBlock;

	public LandscapeData Data
	{
		get => m_data;
		// Setting Data rebuilds the buffer at once, so the new mesh is drawn from the next frame.
		set
		{
			m_data = value;
			UpdateCommandBuffer();
		}
	}

	private void UpdateCommandBuffer()
	{
		if (m_commandBuffer == null)
		{
			m_commandBuffer = new CommandBuffer {name = CommandBufferName};
		}
		if (m_materialPropertyBlock == null)
		{
			m_materialPropertyBlock = new MaterialPropertyBlock();
		}
		// Clearing first keeps draws from piling up over repeated rebuilds.
		m_commandBuffer.Clear();
		m_materialPropertyBlock.Clear();
		m_materialPropertyBlock.SetColor("_Color", m_color);
		m_materialPropertyBlock.SetColor("_FogColor", m_fogColor);
		if (m_data != null)
		{
			// The identity matrix draws the mesh in its own coordinates at the world origin, using
			// submesh 0 and shader pass 0.
			m_commandBuffer.DrawMesh(m_data.Mesh, Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one), m_data.Material,
				0, 0, m_materialPropertyBlock);
		}
	}

	private void CheckCameraOnPreRender(Camera cam)
	{
		bool found = false;

		for (int i = 0; i < m_tags.Length; i++)
		{
			if (cam.CompareTag(m_tags[i]))
			{
				found = true;
				break;
			}
		}

		if (m_commandBuffer == null || !found)
		{
			return;
		}
		// Removing before adding keeps at most one copy per camera although this runs every frame,
		// and it detaches the buffer if the camera stops clearing to the skybox.
		cam.RemoveCommandBuffer(CameraEvent, m_commandBuffer);
		if (cam.clearFlags == CameraClearFlags.Skybox)
		{
			cam.AddCommandBuffer(CameraEvent, m_commandBuffer);
		}

		// Remembered so OnDisable can detach the buffer from this camera.
		if (!m_cams.Contains(cam))
		{
			m_cams.Add(cam);
		}
	}

	/// <summary>
	/// Matches by name, so any buffer named "Landscape" counts, not only this component's own
	/// buffer.
	/// </summary>
	private bool ContainsCommandBuffer(Camera cam, CameraEvent cameraEvent)
	{
		CommandBuffer[] buffers = cam.GetCommandBuffers(cameraEvent);

		for (int i = 0; i < buffers.Length; i++)
		{
			if (buffers[i].name == CommandBufferName)
			{
				return true;
			}
		}

		return false;
	}
	
	private void OnEnable()
	{
		// The count includes this instance, so a single Landscape passes.
		if (FindObjectsOfType<Landscape>().Length > 1)
		{
			Trace.LogError($"{this}: Scene could have only one Landscape-component!");
			return;
		}
		Camera.onPreRender += CheckCameraOnPreRender;
		// Built here so the first pre-render callback already has a buffer to attach.
		UpdateCommandBuffer();
	}

	private void OnDisable()
	{
		for (int i = 0; i < m_cams.Count; i++)
		{
			Camera cam = m_cams[i];

			if (cam != null)
			{
				cam.RemoveCommandBuffer(CameraEvent, m_commandBuffer);
			}
		}
		m_cams.Clear();
		Camera.onPreRender -= CheckCameraOnPreRender;
	}
}
