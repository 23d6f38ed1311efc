/*
 * Runs the end-of-game high-score screen. ShowHighScoreInput sets the win/lose groups, queues one
 * submission per player whose score ScoreManager accepts, opens the panel, draws the table and
 * starts the first entry. Each SubmitHighScore call saves the current entry under the typed name,
 * redraws the table and moves to the next queued entry. When the queue runs dry, the name input
 * container is hidden. The queue and currentSubmission are the state these calls share. The return
 * button always goes back to the main menu; the cancel action does so only while the panel is
 * active.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class HighScoreUIHandler : MonoBehaviour
{
    [SerializeField] private InputActionReference cancelAction;
    [SerializeField] private GameObject highScorePanel;
    [SerializeField] private TextMeshProUGUI highScoreListText;
    [SerializeField] private TextMeshProUGUI currentScoreText;
    [SerializeField] private GameObject newHighScoreInputContainer;
    [SerializeField] private TMP_InputField playerNameInputField;
    [SerializeField] private Button submitScoreButton;
    [SerializeField] private Button returnToMenuButton;

    /// <summary>
    /// One qualifying score together with the theme, level and mode it was earned in, so the entry
    /// is saved with the context captured when the game ended.
    /// </summary>
    private struct HighScoreSubmission
    {
        public int playerIndex;
        public int score;
        public string theme;
        public string level;
        public ScoreManager.GameMode mode;
    }

    /// <summary>
    /// Filled in the order of playerScores and drained one entry at a time by
    /// ProcessNextSubmission.
    /// </summary>
    private Queue<HighScoreSubmission> pendingSubmissions = new Queue<HighScoreSubmission> ();
    private int currentScoreToSubmit;
    private int currentPlayerIndexToSubmit;
    private ScoreManager.GameMode currentGameMode;
    /// <summary>
    /// The entry the name field applies to; it is null when nothing is waiting, and then
    /// SubmitHighScore does nothing.
    /// </summary>
    private HighScoreSubmission? currentSubmission;

    private void Awake ()
    {
        if (cancelAction == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to cancelAction");
        if (highScorePanel == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to highScorePanel");
        if (highScoreListText == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to highScoreListText");
        if (currentScoreText == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to currentScoreText");
        if (newHighScoreInputContainer == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to newHighScoreInputContainer");
        if (playerNameInputField == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to playerNameInputField");
        if (submitScoreButton == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to submitScoreButton");
        if (returnToMenuButton == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to returnToMenuButton");

        // Initialize UI elements
        if (highScorePanel != null)
        {
            // The panel stays hidden until ShowHighScoreInput opens it.
            highScorePanel.SetActive(false);
        }

        if (playerNameInputField != null)
        {
            // This limit only caps typing; SubmitHighScore trims to the same 8 characters in case
            // the text is set some other way.
            playerNameInputField.characterLimit = 8; // Max 8 characters for high score name
        }

        // Add button listeners
        if (submitScoreButton != null)
        {
            submitScoreButton.onClick.AddListener(SubmitHighScore);
        }
        if (returnToMenuButton != null)
        {
            returnToMenuButton.onClick.AddListener(() => GameManager.Instance.ReturnToMainMenu());
        }
    }

    private void OnEnable ()
    {
        if (cancelAction != null)
        {
            cancelAction.action.performed += OnCancelPerformed;
            // The action is enabled here so that performed is raised at all.
            cancelAction.action.Enable();
        }
    }

    private void OnDisable ()
    {
        if (cancelAction != null)
        {
            // Removing the handler stops a disabled component from reacting to cancel presses.
            cancelAction.action.performed -= OnCancelPerformed;
        }
    }

    private void OnCancelPerformed (InputAction.CallbackContext context)
    {
        // Return to menu if high score panel is active
        if (highScorePanel != null && highScorePanel.activeSelf)
        {
            GameManager.Instance.ReturnToMainMenu();
        }
    }

    /// <summary>
    /// Clearing the queue and the current entry first means a repeat call drops any names still
    /// unsubmitted from an earlier call. Every score is checked against the table as it stands
    /// before any of them is added. For example, with [(1, 500), (2, 120)], if only 500 qualifies,
    /// just player 1 is queued and one name prompt appears.
    /// </summary>
    public void ShowHighScoreInput (List<(int playerIndex, int score)> playerScores, ScoreManager.GameMode mode, bool won, string theme, string level)
    {
        currentGameMode = mode;
        pendingSubmissions.Clear();
        currentSubmission = null;

        // Set Win/Lose visibility
        if (GameSceneContext.Instance != null)
        {
            if (GameSceneContext.Instance.winScreenGroup != null)
                GameSceneContext.Instance.winScreenGroup.SetActive(won);
            if (GameSceneContext.Instance.loseScreenGroup != null)
                GameSceneContext.Instance.loseScreenGroup.SetActive(!won);
        }

        // Check all players
        foreach (var playerScore in playerScores)
        {
            if (ScoreManager.Instance.DoesScoreQualifyForHighScore(currentGameMode, playerScore.score))
            {
                pendingSubmissions.Enqueue(new HighScoreSubmission
                {
                    playerIndex = playerScore.playerIndex,
                    score = playerScore.score,
                    theme = theme,
                    level = level,
                    mode = currentGameMode
                });
            }
        }

        // Without the panel reference the queue is still filled, but no prompt is shown.
        if (highScorePanel != null)
        {
            highScorePanel.SetActive(true);
            DisplayHighScores(currentGameMode);
            ProcessNextSubmission();
        }
    }

    public void SubmitHighScore ()
    {
        // Ignores clicks that arrive after the queue is exhausted.
        if (currentSubmission == null) return;

        string playerName = playerNameInputField.text;
        if (string.IsNullOrEmpty(playerName))
        {
            // An empty name is saved as "AAA".
            playerName = "AAA";
        }
        // For example, "ABCDEFGHIJ" becomes "ABCDEFGH"; shorter names are kept whole because Min
        // picks their own length.
        playerName = playerName.Substring(0, Mathf.Min(playerName.Length, 8)); // Ensure max 8 characters

        // The entry is saved under its own mode, theme and level, not whatever was captured later.
        ScoreManager.Instance.AddHighScore(currentSubmission.Value.mode, playerName, currentSubmission.Value.score, currentSubmission.Value.theme, currentSubmission.Value.level);
        
        // Clear input and refresh for next or done
        playerNameInputField.text = "";
        // The table is redrawn so the new entry shows before the next player types.
        DisplayHighScores(currentGameMode);
        ProcessNextSubmission();
    }

    private void ProcessNextSubmission ()
    {
        if (pendingSubmissions.Count > 0)
        {
            currentSubmission = pendingSubmissions.Dequeue();
            playerNameInputField.text = "";
            
            if (currentScoreText != null)
            {
                // Index 1 gets the player 1 label; every other index, including 0, gets the player
                // 2 label.
                string localizedPlayerLabel = currentSubmission.Value.playerIndex == 1 ? 
                    LocalizationManager.Instance.GetLocalizedValue("player_1_label") : 
                    LocalizationManager.Instance.GetLocalizedValue("player_2_label");
                
                // For example, a score of 500 from player 1 shows as the "your score" text, the
                // player 1 text, then " - 500".
                currentScoreText.text = $"{LocalizationManager.Instance.GetLocalizedValue("your_score_label")} {localizedPlayerLabel} - {currentSubmission.Value.score}";
            }
            if (newHighScoreInputContainer != null) newHighScoreInputContainer.SetActive(true);
        }
        else
        {
            // Clearing the entry here keeps a further submit click from saving the last entry
            // twice.
            currentSubmission = null;
            if (newHighScoreInputContainer != null) newHighScoreInputContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the whole list from ScoreManager's current entries for the mode, numbering from 1,
    /// one line per entry as "rank. name - score | theme-level".
    /// </summary>
    private void DisplayHighScores (ScoreManager.GameMode mode)
    {
        List<ScoreManager.HighScoreEntry> scores = ScoreManager.Instance.GetHighScores(mode);
        string scoreString = LocalizationManager.Instance.GetLocalizedValue("high_scores_title") + "\n";
        for (int i = 0; i < scores.Count; i++)
        {
            scoreString += $"{i + 1}. {scores[i].playerName} - {scores[i].score} | {scores[i].theme}-{scores[i].level}\n";
        }
        highScoreListText.text = scoreString;
    }
}
