/*
 * Scales a UI rect uniformly every frame along a sine wave; with zoomAmount 0.2 the scale swings
 * between 0.8 and 1.2.
 */
using UnityEngine;

public class ImageAnimator : MonoBehaviour
{
    [SerializeField]
    private float zoomSpeed = 1.0f;
    [SerializeField]
    private float zoomAmount = 0.2f;

    private RectTransform rect;

    void Start()
    {
        rect = GetComponent<RectTransform>();
    }

    void Update()
    {
        float scale = 1.0f + Mathf.Sin(Time.time * zoomSpeed) * zoomAmount;
        rect.localScale = Vector3.one * scale;
    }
}
