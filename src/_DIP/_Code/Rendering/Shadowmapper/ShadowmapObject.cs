/*
 * Tracks shadow-map baking for a group of mesh renderers and shares a projected shadow matrix with
 * receivers. A caller steps through the renderer sets. GetCurrentRendererSet picks the next set
 * whose renderer receives shadows. Finilize binds the rendered texture to that set's materials and
 * advances the shared index, and finishing the last set clears requireComputing. Invalidate hands
 * every bound texture, plus projectedShadowmap, back through the release callback and restarts
 * from set 0. MoveProjectedShadowMatrix translates the matrix and pushes the result to each
 * subscribed receiver.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Object = UnityEngine.Object;


namespace Rendering
{
    public class ShadowmapObject : IDisposable
    {
        /// <summary>
        /// One entry per constructor renderer, in the same order; m_currentSetIndex walks it front
        /// to back.
        /// </summary>
        private RendererSet[] m_rendererSets;

        private List<ShadowmapReciever> m_projectedShadowMatrixChangeSubscribers;

        /// <summary>
        /// Receives each texture given up by Invalidate; when it is null, Invalidate only resets
        /// progress and leaves the textures bound to their materials.
        /// </summary>
        private Action<RenderTexture> m_releaseRenderTextureAction;

        /// <summary>
        /// Position of the next set to bake; it only grows until Invalidate resets it to 0.
        /// </summary>
        private int m_currentSetIndex;





        public ShadowmapObject(MeshRenderer[] renderers, Action<RenderTexture> releaseRenderTextureAction)
        {
            m_rendererSets = new RendererSet[renderers.Length];
            for (int i = 0; i < m_rendererSets.Length; i++)
            {
                m_rendererSets[i] = new RendererSet {renderer = renderers[i]};
            }

            m_projectedShadowMatrixChangeSubscribers = new List<ShadowmapReciever>(10);

            m_releaseRenderTextureAction = releaseRenderTextureAction;

            m_currentSetIndex = 0;

            // A new object starts out needing a full bake from set 0.
            requireComputing = true;
        }





        public bool requireComputing { get; private set; }

        public RendererSet[] rendererSets
        {
            get { return m_rendererSets; }
        }

        public Matrix4x4 projectedShadowMatrix { get; set; }

        public RenderTexture projectedShadowmap { get; set; }



        /// <summary>
        /// Skips forward past sets whose renderer has receiveShadows off, but never past the last
        /// set, which is returned even if it does not receive shadows. With three sets flagged
        /// false, true, true and the index at 0, the loop moves to 1 and returns set 1. Expects at
        /// least one set.
        /// </summary>
        public RendererSet GetCurrentRendererSet()
        {
            var set = m_rendererSets[m_currentSetIndex];

            while (!set.renderer.receiveShadows && m_currentSetIndex < m_rendererSets.Length - 1)
            {
                m_currentSetIndex++;
                set = m_rendererSets[m_currentSetIndex];
            }

            return set;
        }

        /// <summary>
        /// Meant to be called with the set just returned by GetCurrentRendererSet. The index
        /// advances even when BindShadowMap ignores the texture because it is null or the set is
        /// already bound; once the last set is finished, requireComputing turns false.
        /// </summary>
        public void Finilize(RendererSet rendererSet, RenderTexture shadowmap)
        {
            rendererSet.BindShadowMap(shadowmap);

            if (m_currentSetIndex < m_rendererSets.Length - 1)
            {
                m_currentSetIndex++;
            }
            else
            {
                requireComputing = false;
            }
        }



        /// <summary>
        /// UnbindShadowMap yields null for sets that were never bound, and projectedShadowmap is
        /// passed on as is. Progress resets so the next bake starts again at set 0.
        /// </summary>
        public void Invalidate()
        {
            if (m_releaseRenderTextureAction != null)
            {
                for (int i = 0; i < m_rendererSets.Length; i++)
                {
                    m_releaseRenderTextureAction(m_rendererSets[i].UnbindShadowMap());
                }
                m_releaseRenderTextureAction(projectedShadowmap);
            }
            
            m_currentSetIndex = 0;
            requireComputing = true;
        }

        public void MoveProjectedShadowMatrix(Vector3 offset)
        {
            // Right-multiplying applies the translation before the existing matrix, so offset is
            // expressed in the space of the points the matrix takes in, not in its output space.
            projectedShadowMatrix *= Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one);

            // Every subscriber gets the updated matrix, in the order they subscribed.
            for (int i = 0, c = m_projectedShadowMatrixChangeSubscribers.Count; i < c; i++)
            {
                m_projectedShadowMatrixChangeSubscribers[i].ChangeProjectedShadowMatrix(projectedShadowMatrix);
            }
        }

        public void SubscribeToProjectedShadowMatrixChange(ShadowmapReciever receiver)
        {
            m_projectedShadowMatrixChangeSubscribers.AddOnce(receiver);
        }

        public void UnsubscribeFromeProjectedShadowMatrixChange(ShadowmapReciever receiver)
        {
            m_projectedShadowMatrixChangeSubscribers.Remove(receiver);
        }





        public void Dispose()
        {
            Invalidate();
        }





        /// <summary>
        /// Swaps one renderer onto per-renderer material instances that carry a shadow map, and
        /// back again; m_isBinded turns a second bind or unbind into a no-op.
        /// </summary>
        [Serializable]
        public class RendererSet
        {
            public MeshRenderer renderer;


            private bool m_isBinded;

            private RenderTexture m_shadowmap;
            
            /// <summary>
            /// The renderer's original shared materials, put back on unbind.
            /// </summary>
            private Material[] m_sharedMaterials;
            /// <summary>
            /// Per-renderer instances obtained by reading renderer.materials; they are destroyed on
            /// unbind.
            /// </summary>
            private Material[] m_materials;





            public void BindShadowMap(RenderTexture rt)
            {
                if (m_isBinded || rt == null)
                {
                    return;
                }

                m_shadowmap = rt;


                // Shared materials are captured before renderer.materials is read, because that
                // read gives the renderer its own material instances.
                m_sharedMaterials = renderer.sharedMaterials;
                m_materials = renderer.materials;

                for (int i = 0; i < m_materials.Length; i++)
                {
                    var m = m_materials[i];

                    // Only materials whose shader declares _ShadowMap get the keyword and texture;
                    // the others stay unchanged.
                    if (m.HasProperty("_ShadowMap"))
                    {
                        m.EnableKeyword("SHADOW_MAP_ON");

                        m.SetTexture("_ShadowMap", m_shadowmap);
                    }
                }


                m_isBinded = true;
            }

            public RenderTexture UnbindShadowMap()
            {
                if (!m_isBinded)
                {
                    return null;
                }

                if (m_materials != null)
                {
                    for (int i = 0; i < m_materials.Length; i++)
                    {
                        var m = m_materials[i];

                        if (m.HasProperty("_ShadowMap"))
                        {
                            m.DisableKeyword("SHADOW_MAP_ON");

                            m.SetTexture("_ShadowMap", null);
                        }
                    }
                }

                // Putting the shared materials back detaches the instances, which are then
                // destroyed at once.
                renderer.materials = m_sharedMaterials;
                for (int i = 0; i < m_materials.Length; i++)
                {
                    Object.DestroyImmediate(m_materials[i]);
                }

                m_isBinded = false;
                // The texture is handed back so the owner can release it.
                return m_shadowmap;
            }
        }
    }
}
