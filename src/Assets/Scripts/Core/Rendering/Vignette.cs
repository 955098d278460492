/*
 * Draws a lens-dirt and vignette ring into the scene image after the scene camera renders,
 * switched on and off by quality settings. OnEnable subscribes ChangeQuality, which picks the
 * vignette settings (a default, enabled one when none are given) and either builds or releases the
 * effect. Setup creates the material and ring mesh once and hooks the post-render event; Release
 * unhooks it and destroys both, and also runs on disable.
 */
using System;
using UnityEngine;

namespace Rendering
{
	[Serializable]
	public class VignetteSettings
    {
        public bool enabled = true;
    }

    //This part of solution works only for 1 parallel mesh that located before transparent meshes.
    //Also there is some hardcoded numbers of segments and sizes of meshes.
    //Because this part of solution uses for 1 mesh, i group it to the separated class.
    //This class can be combined with flares.
	public class Vignette : MonoBehaviour
	{
		[SerializeField] private Texture2D					  m_lensDirtTexture;

        [SerializeField] private float                        m_lensDirtAmount      = 1;
        [SerializeField] private float                        m_vignetteAmount      = 1;
        private VignetteSettings m_currentSettings;
        private const int			Segments		  = 45;
		private const float			OuterSize		  = 1.42f;
		private const float			InnerSize		  = 0.8f;
		private const float			ForwardNormalDirection	  = 1f;
		private const float			SideNormalDirection		  = 1f;
		private const float			OuterNormalsLerpFactor		  = 0.25f;
		private const float			InnerNormalsLerpFactor		  = 1f;
		private bool m_isInited;
		private Mesh				m_mesh;
		private Material			m_material;

        private void	OnEnable()
        {
            QualityManager.Subscribe(ChangeQuality, true);
        }

        private void OnDisable()
        {
            QualityManager.Unsubscribe(ChangeQuality);
            Release();
        }

        private void ChangeQuality(QualitySettings qualitySettings)
        {
            m_currentSettings = qualitySettings.vignette ?? new VignetteSettings();
            Reset();
        }
        private void Reset()
        {
            if (m_currentSettings.enabled)
            {
                Setup();
            }
            else
            {
                Release();
            }
        }

        private void	OnSceneCameraPostRender()
		{
			Graphics.SetRenderTarget(MainRender.sceneImage);

			m_material.SetPass(0);

			// The camera's local-to-world matrix keeps the ring fixed relative to the camera
			// whatever its pose.
			Graphics.DrawMeshNow(m_mesh, MainRender.sceneCameraTransform.localToWorldMatrix);
		}

		private void	Setup()
		{
			// Keeps repeated quality changes from adding a second handler or building a second
			// mesh and material.
			if(m_isInited)
			{
				return;
			}

			GenerateMaterial();
			GenerateMesh();

			MainRender.onSceneCameraPostRender += OnSceneCameraPostRender;

            m_isInited = true;
		}

		private void	Release()
		{
			if(!m_isInited)
			{
				return;
			}

			MainRender.onSceneCameraPostRender -= OnSceneCameraPostRender;

            DestroyMesh();
            DestroyMaterial();
            
            m_isInited = false;           
		}

		private void GenerateMesh()
		{
			// Ring of 45 segments: vertex 2i lies on the inner circle (radius 0.8) and 2i+1 on the
			// outer one (radius 1.42), at i/45 of a full turn.
			Vector3[] vertices = new Vector3 [Segments * 2];
			Vector3[] normals  = new Vector3 [Segments * 2];
			int[] 	  indices  = new int [Segments * 2 * 3];
			Vector2[] uvs	   = new Vector2[Segments * 2];

		    var forwardNormal = new Vector3(0f, 0f, ForwardNormalDirection).normalized;

			for(int i = 0; i < Segments; i++)
			{
			    var cos		 = Mathf.Cos(Mathf.PI * 2.0f * ((float) i / Segments));
			    var sin		 = Mathf.Sin(Mathf.PI * 2.0f * ((float) i / Segments));
			    
				var pIn		 = new Vector3(InnerSize * cos, InnerSize * sin, 0);
				var pOut	 = new Vector3(OuterSize * cos, OuterSize * sin, 0);
				
				vertices[i * 2]		 = pIn;
				vertices[i * 2 + 1]	 = pOut;

			    var dir		 = new Vector3(cos * SideNormalDirection, sin * SideNormalDirection, 0).normalized;

				// Inner normals are fully radial (lerp factor 1); outer ones lie a quarter of the
				// way from forward (0,0,1) toward radial.
				normals[i * 2]		 = Vector3.Lerp(forwardNormal, dir, InnerNormalsLerpFactor).normalized;
				normals[i * 2 + 1]	 = Vector3.Lerp(forwardNormal, dir, OuterNormalsLerpFactor).normalized;

				// Each segment has two triangles, (2i, 2i+1, 2i+3) and (2i+3, 2i+2, 2i); e.g. i =
				// 0 gives (0,1,3) and (3,2,0), and the last segment uses 1 and 0 to close the
				// ring.
				indices[i * 3 * 2]	   = i * 2;
				indices[i * 3 * 2 + 1] = (i * 2) + 1;

				if(i < Segments - 1)
				{
					indices[i * 3 * 2 + 2] = (i * 2) + 3;
					indices[i * 3 * 2 + 3] = (i * 2) + 3;
					indices[i * 3 * 2 + 4] = (i * 2) + 2;
				}
				else
				{
					indices[i * 3 * 2 + 2] = 1;
					indices[i * 3 * 2 + 3] = 1;
					indices[i * 3 * 2 + 4] = 0;
				}

				indices[i * 3 * 2 + 5] = i * 2;

				// Inner vertices get UV (0,0) and outer ones (1,1), so the interpolated UV runs
				// from the inner edge to the outer edge.
				uvs[i * 2]			 = new Vector2(0, 0);
				uvs[i * 2 + 1]		 = new Vector2(1, 1);
			}

			m_mesh					 = new Mesh
		   {
				vertices			 = vertices,
				normals				 = normals,
				triangles			 = indices,
				uv					 = uvs
		   };
		}

		private void DestroyMesh()
		{
			if (m_mesh != null)
            {
                DestroyImmediate(m_mesh);
            }
		}

		private void GenerateMaterial()
		{
			m_material					 = new Material(Shader.Find("Hidden/Vignette"));

			// Texture and amounts are copied into the material only here, so later changes to the
			// serialized fields take effect only after a release and a new setup.
			m_material.SetTexture("_MainTex", m_lensDirtTexture);

			m_material.SetFloat("_LensDirtAmount", m_lensDirtAmount);
            m_material.SetFloat("_VignetteAmount", m_vignetteAmount);
        }

		private void DestroyMaterial()
		{
			if (m_material != null)
            {
                DestroyImmediate(m_material);
            }
		}
	}
}
