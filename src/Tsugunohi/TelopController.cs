/*
 * Scrolls a block of text upward by moving its RectTransform with a linear DOTween tween, and
 * returns once the scroll time has passed.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Net.NorroLor.Tsugunohi
{
    public class TelopController : MonoBehaviour
    {
        private RectTransform _rectTransform;
        private Text text;

        private const float baseScreenTime = 20f;

        private void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            text = GetComponentInChildren<Text>();
        }


        public IEnumerator SetTelop(string text, float velocity)
        {
            float backX = _rectTransform.anchoredPosition.x;
            // Keeps the block off to the right while the new text is set, then lets one frame pass
            // before reading its sizeDelta height.
            _rectTransform.anchoredPosition = new Vector2(Screen.width + 100, 0);

            this.text.text = text;
            yield return null;
            //テキストの高さを取得
            float height = this.text.rectTransform.sizeDelta.y;


            _rectTransform.anchoredPosition = new Vector2(backX, -height - 10);


            // Scroll time grows with the line count, e.g. 5 lines at velocity 2 take (5 + 20) / 2
            // = 12.5 s.
            float duration = (text.Split('\n').Length + baseScreenTime) / velocity;
            _rectTransform.DOAnchorPosY(height + 10, duration).SetEase(Ease.Linear);
            yield return new WaitForSeconds(duration);
        }
    }
}
