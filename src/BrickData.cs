/*
 * Serializable plain data: a brick's integer x, y and initial stage.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class BrickData
{
    public int x;
    public int y;
    public int initialStage;
    public BrickData() {  }
}
