using System.Collections.Generic;
using UnityEngine;

namespace Rendering
{
    /// <summary>
    /// An object that owns temporary <see cref="RenderTexture"/> instances.
    /// </summary>
    /// <remarks>
    /// All temporary render textures are guaranteed to be released after this <see cref="System.IDisposable.Dispose"/> method is called.
    /// </remarks>
    public sealed class RenderTextureFactory : System.IDisposable
    {
        private const string DefaultRenderTextureName = "temp_rt";

        /// <summary>
        /// Holds only textures handed out by Get; Release and ReleaseAll return these to Unity's
        /// temporary pool and ignore anything else.
        /// </summary>
        private readonly HashSet<RenderTexture> m_renderTextures;

        public RenderTextureFactory()
        {
            m_renderTextures = new HashSet<RenderTexture>();
        }

        /// <summary>
        /// Returns a rendertexture with specified parameters.
        /// </summary>
        /// <param name="width">The width of the requested RenderTexture in pixels.</param>
        /// <param name="height">The height of the requested RenderTexture in pixels.</param>
        /// <param name="depthBuffer">The depth buffer bits (0, 16 or 24 - see details).</param>
        /// <param name="format">If omitted, format defaults to RenderTextureFormat.Default.</param>
        /// <param name="filterMode">The <see cref="Texture.filterMode"/> set to the returned <see cref="RenderTexture"/>.</param>
        /// <param name="wrapMode">The <see cref="Texture.wrapMode"/> set to the returned <see cref="RenderTexture"/>.</param>
        /// <param name="name">The <see cref="Object.name"/> set to the returned <see cref="RenderTexture"/>.</param>
        public RenderTexture Get(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, FilterMode filterMode = FilterMode.Bilinear,
            TextureWrapMode wrapMode = TextureWrapMode.Clamp, string name = DefaultRenderTextureName)
        {
            // GetTemporary can return a pooled texture last used elsewhere, so filter mode, wrap
            // mode and name are set on every call.
            var rt = RenderTexture.GetTemporary(width, height, depthBuffer, format);
            rt.filterMode = filterMode;
            rt.wrapMode = wrapMode;
            rt.name = name;
            // Tracked so that ReleaseAll or Dispose returns it even if the caller never calls
            // Release.
            m_renderTextures.Add(rt);
            return rt;
        }

        /// <summary>
        /// Releases a temporary <see cref="RenderTexture"/>.
        /// </summary>
        public void Release(RenderTexture rt)
        {
            // Null textures, textures not from this factory and ones already released are ignored,
            // so releasing twice does nothing.
            if (rt != null && m_renderTextures.Contains(rt))
            {
                RenderTexture.ReleaseTemporary(rt);
                m_renderTextures.Remove(rt);
            }
        }

        /// <summary>
        /// Releases all temporary render textures.
        /// </summary>
        public void ReleaseAll()
        {
            // Entries are released inside the loop but removed only afterwards by Clear, because
            // changing the set while enumerating it would throw.
            foreach (var rt in m_renderTextures)
            {
                RenderTexture.ReleaseTemporary(rt);
            }
            m_renderTextures.Clear();
        }

        /// <summary>
        /// Clears the set rather than dropping it, so the factory can still be used after Dispose.
        /// </summary>
        public void Dispose()
        {
            ReleaseAll();
        }
    }
}
