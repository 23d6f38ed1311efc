/*
 * Shows per-player score labels and keeps them in step with ScoreManager. Start registers
 * whichever of the two serialized labels exist under player numbers 1 and 2 and writes a zero
 * score to each. It then subscribes UpdateScoreText to onScoreChanged, and OnDestroy removes that
 * subscription. UpdateScoreText picks a localized prefix, falling back to fixed English text when
 * LocalizationManager has no instance. In a one-player game it shows a plain score label for
 * player 1 and blanks player 2.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }

    [SerializeField] private TextMeshProUGUI player1ScoreText;
    [SerializeField] private TextMeshProUGUI player2ScoreText;

    /// <summary>
    /// Holds only the labels that are actually assigned, so score updates for any other player
    /// number are ignored.
    /// </summary>
    private Dictionary<int, TextMeshProUGUI> scoreTexts = new Dictionary<int, TextMeshProUGUI>();

    private void Awake()
    {
        // Only the first instance is stored; a later copy is not destroyed and still updates its
        // own labels.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void Start()
    {
        if (player1ScoreText != null)
        {
            scoreTexts.Add(1, player1ScoreText);
            // Written before subscribing, so labels show 0 even if ScoreManager never reports a
            // change.
            UpdateScoreText(1, 0);
        }
        if (player2ScoreText != null)
        {
            scoreTexts.Add(2, player2ScoreText);
            UpdateScoreText(2, 0);
        }

        // If ScoreManager has no instance when Start runs, no subscription is made and the labels
        // stay at 0.
        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.onScoreChanged += UpdateScoreText;
        }
    }

    private void OnDestroy()
    {
        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.onScoreChanged -= UpdateScoreText;
        }
    }

    private void UpdateScoreText(int playerIndex, int newScore)
    {
        if (scoreTexts.ContainsKey(playerIndex))
        {
            string scorePrefix = "";
            
            // With one player, a score of 250 for player 1 shows the solo label plus 250, or
            // "Score: 250" without localization, and an update for player 2 clears its label. With
            // two players, player 2 scoring 40 shows "P2: 40" without localization.
            if (PlayerService.Instance != null && PlayerService.Instance.playerCount == 1)
            {
                // Solo player uses "Score:" label instead of "P1:"
                if (playerIndex == 1)
                {
                    scorePrefix = LocalizationManager.Instance != null ? LocalizationManager.Instance.GetLocalizedValue("solo_score_label") : "Score: ";
                    scoreTexts[playerIndex].text = string.Format("{0}{1}", scorePrefix, newScore);
                }
                else
                {
                    scoreTexts[playerIndex].text = "";
                }
                return;
            }

            // Any number other than 1 takes the player 2 key, but only 1 and 2 can pass the
            // scoreTexts check above.
            string labelKey = playerIndex == 1 ? "player1_score" : "player2_score";
            scorePrefix = LocalizationManager.Instance != null ? LocalizationManager.Instance.GetLocalizedValue(labelKey) : (playerIndex == 1 ? "P1: " : "P2: ");
            scoreTexts[playerIndex].text = string.Format("{0}{1}", scorePrefix, newScore);
        }
    }
}
