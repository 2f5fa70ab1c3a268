using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Items
{
    /// <summary>
    /// A row of durability pips: Init shows max of them, SetPoints fills them in proportion, e.g.
    /// 50 of 100 on 5 pips fills 3 (rounded).
    /// </summary>
    public class DurabilityPointsView : MonoBehaviour
    {
        [SerializeField] private List<Image> points = new();
        [SerializeField] private Sprite filledPointSprite;
        [SerializeField] private Sprite emptyPointSprite;

        private int _pointCount;

        public void Init(int max)
        {
            _pointCount = Mathf.Min(max, points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                points[i].gameObject.SetActive(i < _pointCount);
            }
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void SetPoints(int current, int max)
        {
            int filled = max > 0 ? Mathf.RoundToInt((float)current / max * _pointCount) : 0;
            for (int i = 0; i < _pointCount; i++)
            {
                points[i].sprite = i < filled ? filledPointSprite : emptyPointSprite;
            }
        }
    }
}
