/*
 * Shows or hides a group of mesh renderers plus extra random-view objects as one unit, judged
 * against a single world-space box built once from all of them. The constructor records each
 * renderer's enabled flag, and every enable step restores those flags instead of forcing them on.
 * SetVisibility either drives the renderers and random objects directly or, once
 * OverrideVisibilityAction installs a callback, only forwards the flag to it. The last applied
 * mode is cached so repeated requests for the same state do nothing.
 */
using System;
using UnityEngine;

namespace Rendering
{
	public class CullingObject : IDisposable
	{
		public	enum		Mode
		{
			Default,
			Enable,
			Disable,
			Func
		}

		public Bounds									bounds;

		private MeshRenderer[]							m_renderers;
		private bool[]									m_initialRendererStates;
		private ObjectRandomView[]						m_randomObjects;
		private	Mode									m_lastMode;
		private	Func<Renderer, bool>					m_lastModeFunc;

		private	Action<bool>							m_vibibilityAction;

		private bool									m_isVisible						 = true;

		public	bool									isVisible						 => m_isVisible;

		public	CullingObject(MeshRenderer[] renderers, ObjectRandomView[] randomObjects)
		{
		    m_renderers						 = renderers;
			// Indexed in parallel with m_renderers; a renderer that starts disabled stays disabled
			// under Mode.Enable.
			m_initialRendererStates			 = new bool[m_renderers.Length];

			for(int i = 0; i < m_initialRendererStates.Length; ++i)
			{
				m_initialRendererStates[i]	 = m_renderers[i].enabled;
			}

			m_randomObjects					 = randomObjects;

			CalculateBounds();
		}

		private	void	CalculateBounds()
		{
			// Renderers are switched to their recorded states before their bounds are read, then
			// put back with Mode.Default.
			ChangeRenderersStates(Mode.Enable);

			if(m_renderers == null || m_renderers.Length == 0)
			{
				bounds			 = new Bounds();
			}
			else
			{
				bounds = m_renderers[0].bounds;
				for(int i = 1; i < m_renderers.Length; ++i)
				{
					bounds.Encapsulate(m_renderers[i].bounds);
				}
			}

			Bounds randomBounds;

			for(int i = 0; i < m_randomObjects.Length; ++i)
			{
				var randomObject		 = m_randomObjects[i];

				if(randomObject.GetBounds(out randomBounds))
				{
					bounds.Encapsulate(randomBounds);
				}
			}

			ChangeRenderersStates(Mode.Default);
		}

		public	void	ChangeRenderersStates(Mode mode, Func<Renderer, bool> modeFunc = null)
		{
			if(mode == Mode.Default)
			{
				// Default resolves to Enable only when visible and no override callback is set;
				// otherwise renderers are turned off.
				mode					 = (m_isVisible && m_vibibilityAction == null) ? Mode.Enable : Mode.Disable;
			}

			// Skipped when the resolved mode equals the last one (for Func, also with the same
			// delegate), or when Func comes without a delegate. The cached mode starts as Default,
			// which a resolved mode never equals, so the first call always runs.
			if((mode == m_lastMode && (mode != Mode.Func || m_lastModeFunc == modeFunc)) || (mode == Mode.Func && modeFunc == null))
			{
				return;
			}

			for(int i = 0; i < m_renderers.Length; ++i)
			{
				var renderer			 = m_renderers[i];

				switch(mode)
				{
					case Mode.Enable:
						renderer.enabled = m_initialRendererStates[i];
						break;
					case Mode.Disable:
						renderer.enabled = false;
						break;
					case Mode.Func:
						renderer.enabled = modeFunc(renderer);
						break;
					default:
						break;
				}
			}

			m_lastMode						 = mode;
			m_lastModeFunc					 = modeFunc;
		}

		public	void	OverrideVisibilityAction(Action<bool> action)
		{
			var	visible							 = m_isVisible;

			// Hides through the old path, swaps the callback, then reapplies the saved visibility
			// through the new path, both steps forced.
			SetVisibility(false, true);

			m_vibibilityAction				 = action;

			SetVisibility(visible, true);
		}

		public	void	SetVisibility(bool visible, bool force = false)
		{
			if(visible == m_isVisible && !force)
			{
				return;
			}

			if(m_vibibilityAction != null)
			{
				m_vibibilityAction(visible);
			}
			else
			{
				ChangeRenderersStates(visible ? Mode.Enable : Mode.Disable);

				for(int i = 0; i < m_randomObjects.Length; ++i)
				{
					var randomObject		 = m_randomObjects[i];

					if(randomObject != null)
					{
						randomObject.SetVisible(visible, force);
					}
				}
			}

			m_isVisible						 = visible;
		}

		public	float	DistanceTo(Vector3 position)
		{
			return Mathf.Sqrt(SqrDistanceTo(position));
		}

		public	float	SqrDistanceTo(Vector3 position)
		{
			// ClosestPoint returns the position itself inside the box, so the result is zero
			// there; e.g. a box at the origin with extents 1 and position (3,0,0) gives closest
			// point (1,0,0) and squared distance 4.
			return (bounds.ClosestPoint(position) - position).sqrMagnitude;
		}

		public void Dispose()
		{
			m_renderers				 = null;
			m_initialRendererStates	 = null;
			
			m_randomObjects			 = null;
		}
	}
}
