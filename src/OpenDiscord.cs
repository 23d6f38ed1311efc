/*
 * Opens two fixed web pages in the system browser, one through each public method, so UI buttons
 * can call them.
 */
using UnityEngine;

public class OpenDiscord : MonoBehaviour
{
    public void JoinDiscord()
    {
        string discordLink = "https://discord.com/invite/INVITE_CODE";
        Application.OpenURL(discordLink);
    }

    public void GetFullGame()
    {
        string steamLink = "https://store.steampowered.com/app/STEAM_APP_ID/Ratanoid/";
        Application.OpenURL(steamLink);
    }
    
}
