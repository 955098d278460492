/*
 * Builds and shows tutorial highlights and tips. Overloads narrow a GameObject, Transform or
 * context type down to a TipTargetList and pass it to UITutorFadeContext. The
 * GetSingleTipTargetList chain finds a named child, instantiates a pointer prefab from Resources
 * and pairs the two in a TargetViewState. HighlightListItem delays the highlight by a few frames
 * in a coroutine and can switch off the list's horizontal layout until the fade closes.
 */
using System;
using System.Collections;

using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Tutors.Utils {
    public static class TutorHighlightUtils {
        /// <summary>
        /// Prefab names are appended directly, so "Rect_Button_Top_L" loads
        /// Prefabs/UI/Tutorial/Rect_Button_Top_L.
        /// </summary>
        const string RESOURCES_PATH = "Prefabs/UI/Tutorial/";

        public static void Highlight(ContextOwner owner, GameObject target, TutorHighlightShape type = TutorHighlightShape.Circle, TutorHighlightMethod? method = null) {
            Highlight(owner, target.transform, type, method);
        }

        public static void Highlight(ContextOwner owner, Transform target, TutorHighlightShape type = TutorHighlightShape.Circle, TutorHighlightMethod? method = null) {
            UITutorFadeContext.Highlight(owner, new TipTargetList(target), type, method, true);
        }

        /// <summary>
        /// Only this overload lets the caller pass handleInput; the single-target overloads always
        /// pass true.
        /// </summary>
        public static void Highlight(ContextOwner owner, TipTargetList targets, TutorHighlightShape type = TutorHighlightShape.Circle, TutorHighlightMethod? method = null, bool handleInput = true) {
            UITutorFadeContext.Highlight(owner, targets, type, method, handleInput);
        }

        public static void Tip(ContextOwner owner, Transform target, string tipKey,
                               TutorTipPreset preset, Action onClose = null, 
                               TutorHighlightShape type = TutorHighlightShape.Circle) {
            // tipKey is a localization key, and the text shown is whatever LocDB.Get returns for
            // it.
            UITutorFadeContext.Tip(owner, target, LocDB.Get(tipKey), onClose, type, preset);
        }

        /// <summary>
        /// Does nothing when there is no owner or no open fade context.
        /// </summary>
        public static void ForceCloseTutorFade(ContextOwner owner) {
            if (owner != null) {
                UITutorFadeContext tutorFadeContext = owner.Get<UITutorFadeContext>();
                if (tutorFadeContext != null) tutorFadeContext.ForceClose();
            }
        }

        /// <summary>
        /// Loads prefab from resources folder and finds children of the context with the specified name.
        /// Targeting the single active child found.
        /// </summary>
        public static TipTargetList GetSingleTipTargetList<T>(string prefabName, ContextOwner owner, string name) where T : BaseContext {
            // Throws if owner has no context of type T, because its transform is read without a
            // check.
            var context = owner.Get<T>();
            return GetSingleTipTargetList(prefabName, context.transform, name);
        }

        /// <summary>
        /// Loads prefab from resources folder and finds children at the target with the specified name.
        /// Targeting the single active child found.
        /// </summary>
        public static TipTargetList GetSingleTipTargetList(string prefabName, Transform parent, string name) {
            GameObject child = TutorHighlightUtils.GetGUIComponent(parent, name);
            return GetSingleTipTargetList(prefabName, child);
        }

        /// <summary>
        /// Loads prefab from resources folder targeting the specified view.
        /// </summary>
        public static TipTargetList GetSingleTipTargetList(string prefabName, GameObject targetView) {
            return GetSingleTipTargetList(prefabName, targetView.transform);
        }

        /// <summary>
        /// Loads prefab from resources folder targeting the specified view.
        /// </summary>
        public static TipTargetList GetSingleTipTargetList(string prefabName, Transform targetView) {
            TargetViewState targetViewState = LoadGUIComponent(prefabName, targetView);
            return new TipTargetList(targetViewState);
        }

        public static GameObject GetGUIComponent<T>(ContextOwner owner, string name) where T : BaseContext {
            return GetGUIComponent(owner.Get<T>().transform, name);
        }

        /// <summary>
        /// Just searches a child with some certain name.
        /// </summary>
        public static GameObject GetGUIComponent(this Transform transform, string name) {
            // Returns the first match that is itself active, or else the first match even if
            // inactive. An empty result makes the final index access throw.
            GameObject[] components = transform.FindChildrenWithName(name, true);
            for (int i = 0; i < components.Length; ++i) {
                if (components[i].activeSelf) {
                    return components[i];
                }
            }

            return components[0];
        }

        /// <summary>
        /// Loads certains prefab for the specified target view.
        /// </summary>
        public static TargetViewState LoadGUIComponent(string prefabName, GameObject targetView) {
            return LoadGUIComponent(prefabName, targetView.transform);
        }

        /// <summary>
        /// The loaded instance may be null when the prefab is missing, and it is passed on as is.
        /// </summary>
        static TargetViewState LoadGUIComponent(string prefabName, Transform targetView) {
            return new TargetViewState(LoadGUIComponent(prefabName), targetView);
        }

        /// <summary>
        /// Loads certains prefab from resources folder and instantiates it as an active object.
        /// </summary>
        public static GameObject LoadGUIComponent(string prefabName) {
            // Returns null if no prefab exists at that path; otherwise the caller gets a new,
            // active instance.
            GameObject prefab = (GameObject)Resources.Load(RESOURCES_PATH + prefabName);
            if (prefab == null)
                return null;
            GameObject component = GameObject.Instantiate(prefab);
            if (component != null) 
                component.SetActive(true);
            return component;
        }

        public static void HighlightListItem(ContextOwner owner, Transform scrollViewContent, int index, bool disableLayout = false) {
            TimeController.RunCoroutine(HighlightListItemLater(owner, scrollViewContent, index, disableLayout));
        }

        /// <summary>
        /// UI input is locked for two frames before the item is touched, so the highlight targets
        /// the list as it stands after those frames.
        /// </summary>
        static IEnumerator HighlightListItemLater(ContextOwner owner, Transform scrollViewContent, int index, bool disableLayout) {
            GameUI.Lock(owner);
            yield return null;
            yield return null;
            GameUI.Unlock(owner);
            // The layout is taken from the content, or else from one of its children. If neither
            // has one, layout is null and the next line throws.
            if (disableLayout) {
                var layout = scrollViewContent.GetComponent<HorizontalLayoutGroup>()
                          ?? scrollViewContent.GetComponentInChildren<HorizontalLayoutGroup>();
                layout.enabled = false;
                yield return null;
                // The highlight comes one frame after the layout is switched off. The listener is
                // added a frame later, so owner.Get must find the fade context by then.
                Highlight(owner, scrollViewContent.GetChild(index), TutorHighlightShape.LargeBox, TutorHighlightMethod.Parenting);
                yield return null;
                var tutor = owner.Get<UITutorFadeContext>();
                // The layout stays off until the fade context closes, and a new handler is added
                // on every call with disableLayout.
                tutor.OnCloseEvent += () => {
                    layout.enabled = true;
                };
            } else {
                Highlight(owner, scrollViewContent.GetChild(index), TutorHighlightShape.LargeBox, TutorHighlightMethod.Parenting);
            }
        }
    }
}
