/*
 * Shows one UI text at a time with DOTween fades, and each coroutine waits out its fade so callers
 * can yield on it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Net.NorroLor.Tsugunohi
{
    public class TextController : MonoBehaviour
    {
        [SerializeField] private Text _text;

        /// <summary>
        /// True while a text is shown, so SetText fades it out first.
        /// </summary>
        private bool isShowing = false;

        private void Start()
        {
            // Starts as fully transparent white, so the first SetText fades in from nothing.
            _text.color = new Color(1f, 1f, 1f, 0f);
        }

        public IEnumerator SetText(string text, float fadeDuration)
        {
            //テキストが表示されているならば、文字をすべて消す
            if (isShowing)
            {
                // Replacing shown text takes two fades, e.g. 0.5 s out and then 0.5 s in, 1 s in
                // all.
                yield return StartCoroutine(FadeOutText(fadeDuration));
            }

            _text.text = text;
            isShowing = true;
            _text.DOFade(1, fadeDuration);
            yield return new WaitForSeconds(fadeDuration);
        }

        public IEnumerator FadeOutText(float fadeDuration)
        {
            isShowing = false;
            _text.DOFade(0, fadeDuration);
            yield return new WaitForSeconds(fadeDuration);
        }
    }
}
