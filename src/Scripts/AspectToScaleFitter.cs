/*
 * Drives a RectTransform's X and Y scale from how its own width-to-height aspect compares with a
 * stored target ratio, recomputing when the rect's dimensions change, when the component is
 * enabled, or when either public property gets a new value. In None mode it instead copies the
 * rect's current aspect into the target ratio while not playing, clamped to 0.001–1000, so
 * switching to a relative mode afterwards starts near a scale of 1. The tracker marks scale as
 * driven only while a relative mode runs and is cleared on disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    [AddComponentMenu("Layout/Aspect To Scale Fitter", 143)]
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class AspectToScaleFitter : UIBehaviour, ILayoutSelfController, ILayoutController
    {
        public enum AspectMode
        {
            None,

            /// <summary>
            /// Scale equals the rect's current aspect divided by the target ratio.
            /// </summary>
            AspectRelative,

            /// <summary>
            /// Scale equals the target ratio divided by the rect's current aspect.
            /// </summary>
            InvertedAspectRelative,
        }

        [SerializeField]
        public AspectMode m_AspectMode = AspectMode.None;

        /// <summary>
        /// Target width-to-height ratio the relative modes compare against; None mode overwrites it
        /// outside play mode.
        /// </summary>
        [SerializeField] public float m_AspectRatio = 1;

        [System.NonSerialized]
        private RectTransform m_Rect;

        private DrivenRectTransformTracker m_Tracker;

        protected AspectToScaleFitter() {}

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set
            {
                // Recomputes only on a real change, so assigning the same value does no layout
                // work.
                if (!EqualityComparer<AspectMode>.Default.Equals(m_AspectMode, value))
                {
                    m_AspectMode = value;
                    SetDirty();
                }
            }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set
            {
                if (!EqualityComparer<float>.Default.Equals(m_AspectRatio, value))
                {
                    m_AspectRatio = value;
                    SetDirty();
                }
            }
        }

        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            // Scale is no longer driven after clearing, so the layout is flagged to be rebuilt.
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            UpdateRect();
        }

        private void UpdateRect()
        {
            if (!IsActive())
                return;
            
            // A zero side would divide by zero below, so the update is skipped and the current
            // scale and tracker state stay as they are.
            if (rectTransform.rect.width == 0 || rectTransform.rect.height == 0)
            {
                return;
            }

            // Cleared before each pass so that None mode releases the scale axes that a relative
            // mode drove.
            m_Tracker.Clear();

            switch (m_AspectMode)
            {
                case AspectMode.None:
                {
                    // Only outside play mode, so at runtime the stored ratio stays fixed while the
                    // rect resizes.
                    if (!Application.isPlaying)
                        m_AspectRatio = Mathf.Clamp(rectTransform.rect.width / rectTransform.rect.height, 0.001f,
                            1000f);

                    break;
                }

                case AspectMode.AspectRelative:
                case AspectMode.InvertedAspectRelative:
                {
                    m_Tracker.Add(this, rectTransform,
                        DrivenTransformProperties.ScaleX | DrivenTransformProperties.ScaleY);

                    // Example: a 200x100 rect gives baseAspect 2; with target 1, AspectRelative
                    // scales by 2 and InvertedAspectRelative by 0.5.
                    float baseAspect = rectTransform.rect.width / rectTransform.rect.height;
                    float inverseAspectRatio = m_AspectMode == AspectMode.AspectRelative
                        ? baseAspect / m_AspectRatio
                        : m_AspectRatio / baseAspect;

                    Vector3 localScale = Vector3.one * inverseAspectRatio;
                    // Z scale is kept from the transform, since only X and Y are driven.
                    localScale.z = rectTransform.localScale.z;
                    rectTransform.localScale = localScale;
                    break;
                }
            }
        }

        /// <summary>
        /// Both layout callbacks are empty; all work happens in UpdateRect.
        /// </summary>
        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }

        /// <summary>
        /// Applies the change at once instead of waiting for a layout rebuild.
        /// </summary>
        protected void SetDirty()
        {
            UpdateRect();
        }
    }
}
