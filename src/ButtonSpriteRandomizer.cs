/*
 * Sets a random sprite from the list on the Image each time the object is enabled; an empty list
 * leaves the sprite as it is.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ButtonSpriteRandomizer : MonoBehaviour
{
    [SerializeField] private Sprite[] possibleSprites;

    private Image _buttonImage;

    void Awake()
    {
        _buttonImage = GetComponent<Image>();
    }

    void OnEnable()
    {
        RandomizeSprite();
    }

    public void RandomizeSprite()
    {
        if (possibleSprites == null || possibleSprites.Length == 0)
        {
            return;
        }

        if (_buttonImage == null)
        {
            // Fetches again when called before Awake has run.
            _buttonImage = GetComponent<Image>();
        }

        int randomIndex = Random.Range(0, possibleSprites.Length);
        _buttonImage.sprite = possibleSprites[randomIndex];
    }
}
