/*
 * Manages one imposter: a child object carrying a given mesh and a private copy of a material
 * whose _MainTex is a render texture bound from outside. Create must run before Fit, BindTexture
 * or SetVisibility, which use what it builds. Fit places and scales the object around a box seen
 * from a direction and remembers that direction for AngleTest. Invalidate destroys the object and
 * material copy and returns the texture through the release callback, after which Create can build
 * again.
 */
using System;
using Rendering.Utils;
using UnityEngine;

namespace Rendering
{
	public class ImposterObject : IDisposable
	{
		private static readonly int			  TexturePropertyID		 = Shader.PropertyToID("_MainTex");
		private const	string				  ImposterName           = "imposter";

		private	Action<RenderTexture>		  m_releaseRenderTextureAction;

		private Transform					  m_imposterTransform;
		private MeshRenderer				  m_imposterRenderer;
		private Material					  m_imposterMaterial;
		private RenderTexture				  m_imposterTexture;

		private Vector3						  m_fitLookDirection;

		public	bool			isCreated				 { get; private set; }
		public	bool			requireComputing		 { get; private set; }
		public	Vector3			size					 { get; private set; }
		public	Quaternion		rotation				 { get; private set; }

		public	ImposterObject(Action<RenderTexture> releaseRenderTextureAction)
		{
		    m_releaseRenderTextureAction	 = releaseRenderTextureAction;
		}

		public	void	Create(Mesh mesh, Material material, Transform parent)
		{
			// Repeated calls while created keep the existing object.
			if(isCreated)
			{
				return;
			}

			var	imposterGameObject	 = new GameObject(ImposterName);

			imposterGameObject.layer	 = 29;

			m_imposterTransform			 = imposterGameObject.transform;
			m_imposterTransform.parent	 = parent;

			var	meshFilter				 = imposterGameObject.AddComponent<MeshFilter>();

			meshFilter.sharedMesh		 = mesh;
			
			m_imposterRenderer			 = imposterGameObject.AddComponent<MeshRenderer>();
			// An instantiated copy, so binding a texture leaves the source material untouched;
			// Invalidate destroys this copy.
			m_imposterRenderer.material	 = m_imposterMaterial = UnityEngine.Object.Instantiate(material);

			isCreated					 = true;
		}

		public	void	Fit(Bounds bounds, Vector3 lookDirection)
		{
			m_fitLookDirection = lookDirection;
			AlignToBounds.AlignObject(m_imposterTransform, m_fitLookDirection, bounds);

			size		 = m_imposterTransform.lossyScale;
			rotation	 = m_imposterTransform.rotation;
		}
	
		public	void	BindTexture(RenderTexture rt)
		{
			m_imposterTexture					 = rt;
			m_imposterMaterial.SetTexture(TexturePropertyID, m_imposterTexture);
		}

	    public	void	Invalidate()
		{
			if(isCreated)
			{
				if(m_imposterTransform != null)
				{
					     UnityEngine.Object.DestroyImmediate(m_imposterTransform.gameObject);
				}

				UnityEngine.Object.DestroyImmediate(m_imposterMaterial);

				// The callback also receives null when no texture was bound.
				m_releaseRenderTextureAction?.Invoke(m_imposterTexture);
				m_imposterTexture	 = null;

				isCreated			 = false;
			}
		}

		public	void	SetVisibility(bool visible)
		{
			m_imposterRenderer.enabled	 = visible;
		}

		public	void	Dispose()
		{
		    Invalidate();
		}

		public void		Move(Vector3 originOffset)
		{
			if(isCreated)
			{
				m_imposterTransform.position	 += originOffset;
			}
		}

		private void	OnDestroy()
		{
			Invalidate();
		}

		public	bool	AngleTest(Vector3 lookDirection, float angle)
		{
			// True when the view has turned more than angle degrees from the direction used in
			// Fit; e.g. fit along (0,0,1) and now (1,0,1) is 45 degrees, so with angle 30 it
			// returns true.
			return Vector3.Angle(m_fitLookDirection, lookDirection) > angle;
		}
	}
}
