/*
 * Marks a track object as an obstacle for the AI. Init caches its transform and track item, copies
 * its BoxCollider's local bounds and then disables that collider. The AI agent wrapping it is
 * created lazily on first access.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Track/AiObstacle")]
public sealed class AiObstacle : MonoBehaviour
{
	[SerializeField]
	[HideInInspector]
	private Transform m_cachedTransform;

	[SerializeField]
	[HideInInspector]
	private TrackItem m_trackItem;

	CarXAIObstacleAgent m_aiAgent;

	[SerializeField]
	private Bounds m_localBounds;
	public Bounds localBounds { get { return m_localBounds; } }

	public Transform cachedTransform { get { return m_cachedTransform; } }
	public TrackItem trackItem { get { return m_trackItem; } }
	/// <summary>
	/// The agent is created once, on first read, and reused afterwards.
	/// </summary>
	public ICarXAIAgent aiAgent { get { return m_aiAgent ?? (m_aiAgent = new CarXAIObstacleAgent(this)); } }

	public void Init(TrackItem trackItem)
	{
		m_cachedTransform = transform;
		m_trackItem = trackItem;

		BoxCollider boxCol = GetComponent<BoxCollider>();

		// Without a BoxCollider, m_localBounds keeps its serialized value.
		if(boxCol != null)
		{
			m_localBounds = new Bounds(boxCol.center, boxCol.size);
			// Only the center is rotated by the local rotation; the size stays axis-aligned.
			m_localBounds.center = m_cachedTransform.localRotation * m_localBounds.center;
			boxCol.enabled = false;
		}
	}
}
