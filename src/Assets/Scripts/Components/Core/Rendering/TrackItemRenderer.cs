/*
 * Groups culling, shadowmap and imposter objects for a set of mesh renderers and ties them to the
 * shared TrackRender instance: Init builds and registers them, and Dispose unregisters and
 * disposes them.
 */
using System;
using UnityEngine;

namespace Rendering
{
    public class TrackItemRenderer : IDisposable
    {
        private bool m_isRegistered;

        public CullingObject cullingObject;
        public ShadowmapObject shadowmapObject;
        public ImposterObject imposterObject;

        public void Init(MeshRenderer[] renderers, ObjectRandomView[] randomObjects)
        {
            cullingObject = new CullingObject(renderers, randomObjects);

            // Without a TrackRender instance, only the culling object exists and the item stays
            // unregistered, so Dispose does nothing.
            if (TrackRender.instance != null)
            {
                shadowmapObject = new ShadowmapObject(renderers, TrackRender.instance.shadowmapSystem.ReleaseRenderTexture);

                imposterObject = new ImposterObject(TrackRender.instance.imposterSystem.ReleaseRenderTexture);

                TrackRender.instance.Register(this);
                m_isRegistered = true;
            }
        }

        public void Dispose()
        {
            if (m_isRegistered && TrackRender.instance != null)
            {
                TrackRender.instance.Unregister(this);

                cullingObject.Dispose();
                shadowmapObject.Dispose();
                imposterObject.Dispose();
            }
        }
    }
}
