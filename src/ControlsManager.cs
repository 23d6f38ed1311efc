/*
 * Routes Input System action callbacks to one or two paddle controllers and toggles pause, as a
 * single instance kept across scenes. When PlayerService reports one player, the second player's
 * move and jump bindings and the mouse all drive player 1. Otherwise the mouse goes to whichever
 * paddle the mouse-control setting names. If PlayerService is absent, the two-player routing
 * applies.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ControlsManager : MonoBehaviour
{
    public static ControlsManager Instance { get; private set; }

    [Header("References")]
    public PaddleController player1Paddle;
    public PaddleController player2Paddle;
    

    private PlayerInput playerInputComponent;

    /// <summary>
    /// Player index, 1 or 2, that owns the mouse in two-player mode; any other value leaves mouse
    /// input unused there. It stays 1 until Initialize copies the saved setting.
    /// </summary>
    private int mouseControlPlayer = 1;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            playerInputComponent = GetComponent<PlayerInput>();
            if (playerInputComponent == null)
            {
                Debug.LogError("PlayerInput component not found on ControlsManager GameObject!");
                // The instance stays registered and persistent even without a PlayerInput; the
                // return only ends Awake.
                return;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Initialize() 
    {
        // SettingsManager.Instance must exist when this is called, because it is dereferenced
        // without a check.
        UpdateMouseControlPlayer(SettingsManager.Instance.MouseControlPlayer);
    }

    public void UpdateMouseControlPlayer(int playerIndex)
    {
        mouseControlPlayer = playerIndex;
    }

    public void OnMovePlayer1(InputAction.CallbackContext context)
    {
        if (player1Paddle != null)
        {
            player1Paddle.OnMove(context);
        }
    }

    public void OnJumpPlayer1(InputAction.CallbackContext context)
    {
        if (player1Paddle != null)
        {
            player1Paddle.OnJump(context);
        }
    }

    public void OnMovePlayer2(InputAction.CallbackContext context)
    {
        if (PlayerService.Instance != null && PlayerService.Instance.playerCount == 1)
        {
            if (player1Paddle != null) player1Paddle.OnMove(context);
        }
        else
        {
            if (player2Paddle != null) player2Paddle.OnMove(context);
        }
    }

    public void OnJumpPlayer2(InputAction.CallbackContext context)
    {
        if (PlayerService.Instance != null && PlayerService.Instance.playerCount == 1)
        {
            if (player1Paddle != null) player1Paddle.OnJump(context);
        }
        else
        {
            if (player2Paddle != null) player2Paddle.OnJump(context);
        }
    }

    public void OnMouseX(InputAction.CallbackContext context)
    {
        if (PlayerService.Instance != null && PlayerService.Instance.playerCount == 1)
        {
            if (player1Paddle != null) player1Paddle.OnMouseX(context);
        }
        else
        {
            // In two-player mode, a mouse index of 2 with no player 2 paddle assigned sends mouse
            // movement nowhere rather than to player 1.
            if (mouseControlPlayer == 1 && player1Paddle != null)
            {
                player1Paddle.OnMouseX(context);
            }
            else if (mouseControlPlayer == 2 && player2Paddle != null)
            {
                player2Paddle.OnMouseX(context);
            }
        }
    }

    public void OnMouseJump(InputAction.CallbackContext context)
    {
        if (PlayerService.Instance != null && PlayerService.Instance.playerCount == 1)
        {
            if (player1Paddle != null) player1Paddle.OnJump(context);
        }
        else
        {
            if (mouseControlPlayer == 1 && player1Paddle != null)
            {
                player1Paddle.OnJump(context);
            }
            else if (mouseControlPlayer == 2 && player2Paddle != null)
            {
                player2Paddle.OnJump(context);
            }
        }
    }


    public void OnPaused(InputAction.CallbackContext context)
    {
        // Only the performed phase toggles, so the started and canceled callbacks of the same
        // press do not flip pause again.
        if (context.performed)
        {
            if (PauseManager.Instance != null)
            {
                PauseManager.Instance.TogglePause();
            }
        }
    }
}
