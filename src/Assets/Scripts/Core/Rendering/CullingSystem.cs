/*
 * Keeps a list of culling objects and, on each UpdateLoop call, tests every object's box against
 * the camera frustum and hands the result to its SetVisibility. Init must run before Register,
 * Unregister or UpdateLoop, because it creates the list and the six-plane buffer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rendering
{
	public class CullingSystem : MonoBehaviour
	{
		private	List<CullingObject>				m_cullingObjects;
		private Plane[]							m_cameraFrustumPlanes;

		public	void							Init()
		{
			m_cullingObjects					 = new List<CullingObject>();
			m_cameraFrustumPlanes				 = new Plane[6];
		}

		public	void							Register(CullingObject cullingObject)
		{
			if(!m_cullingObjects.Contains(cullingObject))
			{
				m_cullingObjects.Add(cullingObject);
			}
		}

		public	void							Unregister(CullingObject cullingObject)
		{
			if(m_cullingObjects.Contains(cullingObject))
			{
				m_cullingObjects.Remove(cullingObject);
			}
		}

		public	void							UpdateLoop(Camera camera)
		{
			Optimizations.CalculateFrustumPlanes(m_cameraFrustumPlanes, camera);

			for(int i = 0; i < m_cullingObjects.Count; ++i)
			{
				var cullingObject				 = m_cullingObjects[i];

				cullingObject.SetVisibility(GeometryUtility.TestPlanesAABB(m_cameraFrustumPlanes, cullingObject.bounds));
			}
		}

		public	void							ChangeWorldOrigin(Vector3 originOffset)
		{
		    for(int i = 0; i < m_cullingObjects.Count; ++i)
		    {
		        // bounds is a field on a class instance, so this shifts the stored box in place.
		        m_cullingObjects[i].bounds.center	 -= originOffset;
		    }
		}

		private	void							OnDestroy()
		{
			m_cullingObjects.Clear();
			m_cullingObjects					 = null;
		}
	}
}
