/*
 * Applies a shadow map object's projected shadow to a Projector through a private copy of the
 * Projector's material. SetProjectedShadow writes the texture and matrix, or clears them for null.
 * It also moves the receiver's subscription from the old object to the new one, after which matrix
 * moves arrive through ChangeProjectedShadowMatrix.
 */
using UnityEngine;


namespace Rendering
{
    namespace Shadowmapper
    {
        [RequireComponent(typeof(Projector))]
        public class ShadowmapProjectorReciever : ShadowmapReciever
        {
            private Material m_material;





            public override void SetProjectedShadow(ShadowmapObject shadowmapObject)
            {
                // Passing the current object again leaves the material and subscription untouched.
                if (shadowmapObject == m_shadowmapObject)
                {
                    return;
                }
                

                // The first call clones the projector's material and assigns the clone back, so
                // later keyword and texture changes affect only this projector.
                var material = m_material ?? (m_material = GetComponent<Projector>().material = new Material(GetComponent<Projector>().material));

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
            /// Points the inherited position property at another transform.
            /// </summary>
            public void SetTargetObject(Transform t)
            {
                m_transform = t;
            }

            public override void ChangeProjectedShadowMatrix(Matrix4x4 matrix)
            {
                m_material.SetMatrix(ShaderProperty.ProjectedShadowMtx, matrix);
            }
        }
    }
}
