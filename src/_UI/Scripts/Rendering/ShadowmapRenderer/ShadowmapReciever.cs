/*
 * Defines the receivers that a shadow map system hands shadow map objects to. The base class
 * registers itself with the track's shadowmap system on Awake, unregisters on OnDestroy and
 * exposes its position; its two hooks do nothing. ShadowmapRendererReciever applies the projected
 * shadow texture, matrix and keyword to material instances of its child renderers. It then follows
 * matrix moves through the shadow map object's subscriber list.
 */
using UnityEngine;

using Object = UnityEngine.Object;


namespace Rendering
{
    public class ShadowmapReciever : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are looked up once and shared by every receiver.
        /// </summary>
        protected static class ShaderProperty
        {
            public const string ProjectedShadowKeyword = "GLOBAL_SHADOW_ON";

            public static int ProjectedShadowMap = Shader.PropertyToID("_GlobalShadowMap");
            public static int ProjectedShadowMtx = Shader.PropertyToID("_GlobalShadowMtx");
        }



        protected Transform m_transform;

        protected ShadowmapObject m_shadowmapObject;





        public Vector3 position
        {
            get { return m_transform.position; }
        }



        public virtual void SetProjectedShadow(ShadowmapObject shadowmapObject) { }

        public virtual void ChangeProjectedShadowMatrix(Matrix4x4 matrix) { }





        /// <summary>
        /// Registration happens only if TrackRender.instance exists at Awake; this class does not
        /// retry later.
        /// </summary>
        void Awake()
        {
            m_transform = transform;
            
            if (TrackRender.instance != null)
            {
                TrackRender.instance.shadowmapSystem.Register(this);
            }
        }

        void OnDestroy()
        {
            if (TrackRender.instance != null)
            {
                TrackRender.instance.shadowmapSystem.Unregister(this);
            }
        }
    }

	public class ShadowmapRendererReciever : ShadowmapReciever
	{
        private Material[] m_materials;





        /// <summary>
        /// Same pattern as the projector receiver: a no-op for the current object, otherwise every
        /// collected material is written or cleared before the subscription moves.
        /// </summary>
        public override void SetProjectedShadow(ShadowmapObject shadowmapObject)
        {
            if (shadowmapObject == m_shadowmapObject)
            {
                return;
            }


            // Materials are gathered on first use and cached, so renderers added under this object
            // afterwards are not included.
            var materials = m_materials ?? (m_materials = CollectMaterials());
            
            for (int j = 0, d = materials.Length; j < d; j++)
            {
                var material = m_materials[j];

                if (shadowmapObject != null)
                {
                    material.EnableKeyword(ShaderProperty.ProjectedShadowKeyword);

                    material.SetTexture(ShaderProperty.ProjectedShadowMap, shadowmapObject.projectedShadowmap);
                    material.SetMatrix(ShaderProperty.ProjectedShadowMtx, shadowmapObject.projectedShadowMatrix);
                }
                else
                {
                    material.DisableKeyword(ShaderProperty.ProjectedShadowKeyword);

                    material.SetTexture(ShaderProperty.ProjectedShadowMap, null);
                }
            }

            if (m_shadowmapObject != null)
            {
                m_shadowmapObject.UnsubscribeFromeProjectedShadowMatrixChange(this);
            }
            m_shadowmapObject = shadowmapObject;
            if (shadowmapObject != null)
            {
                m_shadowmapObject.SubscribeToProjectedShadowMatrixChange(this);
            }
        }

        /// <summary>
        /// Writes the moved matrix into each cached material.
        /// </summary>
        public override void ChangeProjectedShadowMatrix(Matrix4x4 matrix)
        {
            for (int i = 0, c = m_materials.Length; i < c; i++)
            {
                m_materials[i].SetMatrix(ShaderProperty.ProjectedShadowMtx, matrix);
            }
        }

        private Material[] CollectMaterials()
        {
            var materials              = new System.Collections.Generic.List<Material>();
            // Passing true includes inactive children, so their materials are prepared as well.
            var rendererComponents = gameObject.GetComponentsInChildren<Renderer>(true);

            for (int i = 0, c = rendererComponents.Length; i < c; i++)
            {
                Renderer renderer = rendererComponents[i];
                Material[] materialList = renderer.sharedMaterials;

                for (int j = 0, d = materialList.Length; j < d; j++)
                {
                    Material material = materialList[j];

                    if (material != null)
                    {
                        // Only slots whose shader declares _GlobalShadowMap are kept; null slots
                        // are skipped.
                        if (material.HasProperty(ShaderProperty.ProjectedShadowMap))
                        {
                            renderer.materials[j] = materialList[j];
                            // Adds this renderer's own instance for the slot; reading
                            // renderer.materials gives per-renderer copies, so the keyword and
                            // texture changes stay off the shared asset.
                            materials.Add(renderer.materials[j]);
                        }
                    }
                }
            }

            return materials.ToArray();
        }
    }
}
