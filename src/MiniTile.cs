using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class handles polymorphic behaviour for the tiles displayed in the minigrids.
/// It has to produce a visual representation of a tile that visualy matches the behavior
/// of the tile visuals on the main game.
/// </summary>
public class MiniTile : MonoBehaviour
{
    [SerializeField] private Text letterText;
    [SerializeField] private Image background;

    // Sets the letter of the tile to the given letter
    public void SetLetter(string l)
    {
        letterText.text = l;
        // Resetting to black here means a letter change always starts from the unselected look.
        background.color = Color.black;
    }

    // Sets the background color to the given color
    public void Select(Color color)
    {
        background.color = color;
    }

    // Sets the last tile of a word
    internal void SetLast()
    {
        // Only rewrites the text with its own value; the tile's colour is left as Select set it.
        letterText.text = string.Format("{0}", letterText.text);
    }
}
