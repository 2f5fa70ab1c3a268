/*
 * Caches the required CanvasGroup on Awake and checks strings against a serialized tag list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.UI
{
  [RequireComponent(typeof(CanvasGroup))]
  public class MainSceneCanvas : MonoBehaviour
  {
    [SerializeField]
    private List<string> tags;

    private CanvasGroup canvasGroup;
    public CanvasGroup CanvasGroup => canvasGroup;

    private void Awake()
    {
      canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Exact, case-sensitive match against the list.
    /// </summary>
    public bool HasTag(string tag) => tags.Contains(tag);
  }
}
