// Stand-in for NGUI's UIFont: a bitmap font; measures text as if every character were half the font size wide.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public int size = 16;

	// Size of the printed text relative to the font size (x: widest line, y: number of lines), as NGUI gives it.
	public Vector2 CalculatePrintedSize(string text)
	{
		string[] lines = (text ?? "").Split('\n');
		int widest = 0;
		foreach (string line in lines)
			widest = Mathf.Max(widest, line.Length);
		// NGUI measures each glyph of the font; this stub counts every character as half the font
		// size.
		return new Vector2(widest * 0.5f, lines.Length);
	}
}
