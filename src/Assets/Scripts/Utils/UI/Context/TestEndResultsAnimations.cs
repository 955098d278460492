/*
 * Reveals three star animators one after another. All three are hidden first; then one star is
 * activated and its animator enabled every 0.5 seconds, so the third appears 1.5 seconds in. Unity
 * runs an IEnumerator Start as a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace Utils.UI.Context
{
    public class TestEndResultsAnimations : MonoBehaviour
    {
        public Animator starOneAnimator;
        public Animator starTwoAnimator;
        public Animator starThreeAnimator;

        public IEnumerator Start()
        {
            starOneAnimator.gameObject.SetActive(false);
            starTwoAnimator.gameObject.SetActive(false);
            starThreeAnimator.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.5f);
            starOneAnimator.gameObject.SetActive(true);
            starOneAnimator.enabled = true;

            yield return new WaitForSeconds(0.5f);
            starTwoAnimator.gameObject.SetActive(true);
            starTwoAnimator.enabled = true;

            yield return new WaitForSeconds(0.5f);
            starThreeAnimator.gameObject.SetActive(true);
            starThreeAnimator.enabled = true;
        }
    }
}
