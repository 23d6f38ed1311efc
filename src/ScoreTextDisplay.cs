/*
 * Shows a floating score popup that styles itself by score tier, rises, grows its font and then
 * destroys its own GameObject. SetScoreValue picks a tier index from the thresholds, sets the
 * color and stores a target font size and lifetime. The coroutine started in Start reads those
 * values, so SetScoreValue has to run before Start. If it has not run, the lifetime is still 0 and
 * the popup is destroyed on the first frame.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ScoreTextDisplay : MonoBehaviour
{
    [SerializeField] private float moveDistance = 0.5f;
    [SerializeField] private float moveSpeed = 1f;
    [Header("Dynamic Text Properties")]
    [SerializeField] private float initialFontSize = 0.5f;
    [SerializeField] List<Color> scoreColors;
    [SerializeField] List<float> scoreSizes;
    [SerializeField] List<float> scoreLifetimes;
    [SerializeField] List<int> scoreThresholds;

    private TextMeshPro _tmpText;
    private float _targetFontSize;
    private float _currentLifetime;

    private void Awake()
    {
        // Hole den TextMeshPro-Komponenten vom selben GameObject
        _tmpText = GetComponent<TextMeshPro>();
        if (_tmpText == null)
        {
            Debug.LogError("TextMeshPro component not found on ScoreTextDisplay GameObject.", this);
            // Ohne Text nutzlos, daher deaktivieren
            this.enabled = false;
        }
    }

    private void Start()
    {
        // Starte die Coroutine, die den Text animiert und dann zerstört.
        StartCoroutine(FloatUpAndDespawn());
    }

    public void SetScoreValue(int score)
    {
        if (_tmpText == null) return; 
        _tmpText.text = score.ToString();
        _tmpText.fontSize = initialFontSize;
        int idx = 0;
        // Keeps the last threshold the score reaches. Example: with thresholds [0, 100, 500] and a
        // score of 250, index 1 is kept and the loop breaks at 500. A score below every threshold
        // stays at index 0. This assumes the thresholds are in ascending order.
        for(int i = 0; i < scoreThresholds.Count; i++)
        {
            if (score < scoreThresholds[i])
            {
                break;
            }
            else
            {
                idx = i;
            }
        }
        // A tier missing from a list falls back: the color stays unchanged, the size uses
        // initialFontSize and the lifetime is 3 seconds.
        if (idx < scoreColors.Count)
        {
            _tmpText.color = scoreColors[idx];
        }
        if (idx < scoreSizes.Count)
        {
            _targetFontSize = scoreSizes[idx];
        }
        else
        {
            _targetFontSize = initialFontSize;
        }
        if (idx < scoreLifetimes.Count)
        {
            _currentLifetime = scoreLifetimes[idx];
        }
        else
        {
            _currentLifetime = 3f;
        }
    }

    private IEnumerator FloatUpAndDespawn()
    {
        float timer = 0f;
        Vector3 startPosition = transform.position;

        float fontSizeTimer = 0f;
        // The growth time is 20 times the first frame's delta, about 0.33 s at 60 fps, so it
        // depends on the frame rate at spawn.
        float fontSizeAnimationDuration = 20f * Time.deltaTime;

        // The lifetime is read again every frame. Rising is linear at moveSpeed and capped at
        // moveDistance: with 1 and 0.5, the popup stops after 0.5 s and holds there until it is
        // destroyed.
        while (timer < _currentLifetime)
        {
            //Position anpassen (nach oben bewegen)
            float scaledMoveDistance = Mathf.Min(moveSpeed * timer, moveDistance);
            transform.position = startPosition + Vector3.up * scaledMoveDistance;
            if (fontSizeTimer < fontSizeAnimationDuration) 
            {
                // 2. Schriftgröße animieren
                fontSizeTimer += Time.deltaTime;

                _tmpText.fontSize = Mathf.Lerp(initialFontSize, _targetFontSize, fontSizeTimer / fontSizeAnimationDuration);
            }
            timer += Time.deltaTime;
            yield return null;
        }
        Destroy(gameObject);
    }

    public void SetText(string text)
    {
        Debug.Log("textTest");
        // Replaces only the text and leaves color, size and lifetime as they are.
        TextMeshPro tmp = GetComponent<TextMeshPro>();
        if (tmp != null)
        {
            tmp.text = text;
        }
    }
}
