using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// One player's paddle: moved by its keys or the mouse between the walls, and able to jump.
/// </summary>
public class PaddleController : MonoBehaviour
{
    /// <summary>
    /// 1-based, set by PlayerService when the paddle spawns.
    /// </summary>
    public int playerIndex;

    [SerializeField] private GameConfig config;
    [SerializeField] private Transform visualTransform;
    [SerializeField] private float moveSpeed = 10f;
    [SerializeField] private float mouseUnitsPerCount = 0.01f;
    /// <summary>
    /// The inner faces of the side walls sit at -wallX and +wallX.
    /// </summary>
    [SerializeField] private float wallX = 6f;
    [SerializeField] private float jumpHeight = 0.6f;
    [SerializeField] private float jumpDuration = 0.3f;

    private BoxCollider2D _collider;
    private float _moveInput;
    private float _speedMultiplier = 1f;

    public bool IsJumping { get; private set; }
    public Transform VisualTransform => visualTransform;

    private void Awake()
    {
        _collider = GetComponent<BoxCollider2D>();
        if (config == null && LevelManager.Instance != null)
        {
            config = LevelManager.Instance.Config;
        }
    }

    private void Update()
    {
        if (_moveInput != 0f)
        {
            MoveBy(_moveInput * moveSpeed * _speedMultiplier * Time.deltaTime);
        }
    }

    /// <summary>
    /// The held direction (-1 to 1) moves the paddle every frame; release stops it.
    /// </summary>
    public void OnMove(InputAction.CallbackContext context)
    {
        _moveInput = context.canceled ? 0f : context.ReadValue<float>();
    }

    /// <summary>
    /// The mouse's x movement moves the paddle at once, scaled by the mouse sensitivity setting.
    /// </summary>
    public void OnMouseX(InputAction.CallbackContext context)
    {
        if (!context.performed || Time.timeScale == 0f) return;
        float sensitivity = SettingsManager.Instance != null ? SettingsManager.Instance.MouseSensitivity : 1f;
        MoveBy(context.ReadValue<float>() * sensitivity * mouseUnitsPerCount);
    }

    public void OnJump(InputAction.CallbackContext context)
    {
        if (!context.performed || Time.timeScale == 0f || IsJumping) return;
        StartCoroutine(JumpRoutine());
    }

    /// <summary>
    /// Sets the width that the paddle's colliders report, then keeps the wider paddle inside the walls.
    /// </summary>
    public void SetPaddleWidth(float width)
    {
        foreach (BoxCollider2D box in GetComponents<BoxCollider2D>())
        {
            box.size = new Vector2(width, box.size.y);
        }
        MoveBy(0f);
    }

    /// <summary>
    /// 1 restores the normal speed.
    /// </summary>
    public void ApplySpeedMultiplier(float multiplier)
    {
        _speedMultiplier = multiplier;
    }

    private void MoveBy(float deltaX)
    {
        float halfWidth = _collider != null ? _collider.size.x / 2f : 0f;
        Vector3 position = transform.position;
        position.x = Mathf.Clamp(position.x + deltaX, -wallX + halfWidth, wallX - halfWidth);
        transform.position = position;
    }

    /// <summary>
    /// Rises and falls back along half a sine wave; the landing sound follows the landing after
    /// the configured delay.
    /// </summary>
    private IEnumerator JumpRoutine()
    {
        IsJumping = true;
        if (config != null) AudioManager.Instance?.PlayRandomSFX(config.playerJumpSFX);

        float baseY = transform.position.y;
        for (float elapsed = 0f; elapsed < jumpDuration; elapsed += Time.deltaTime)
        {
            SetHeight(baseY + Mathf.Sin(elapsed / jumpDuration * Mathf.PI) * jumpHeight);
            yield return null;
        }
        SetHeight(baseY);
        IsJumping = false;

        if (config != null)
        {
            yield return new WaitForSeconds(config.jumpLandingSFXDelay);
            AudioManager.Instance?.PlayRandomSFX(config.jumpLandingSFX);
        }
    }

    private void SetHeight(float y)
    {
        Vector3 position = transform.position;
        position.y = y;
        transform.position = position;
    }
}
