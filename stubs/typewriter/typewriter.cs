// Stand-in for typewriter (the mechanical typewriter asset): replacement written from its one caller.
// It keeps the sheet as text (paper in or out, the typed lines, shift held) and reports misuse as an
// error value; nothing is animated or played.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class typewriter : MonoBehaviour
{
	/// <summary>
	/// not_set: no error.
	/// </summary>
	public enum errors
	{
		not_set,
		no_paper,
		paper_already_in,
		no_such_button
	}

	/// <summary>
	/// The characters of the letter keys, one per button number.
	/// </summary>
	public string letters = "1234567890QWERTYUIOPASDFGHJKLZXCVBNM";

	private bool paperIn;
	private bool shift;
	private readonly List<string> lines = new List<string>();
	private readonly StringBuilder line = new StringBuilder();

	public errors PaperInit()
	{
		if (paperIn)
		{
			return errors.paper_already_in;
		}
		paperIn = true;
		lines.Clear();
		line.Length = 0;
		return errors.not_set;
	}

	public errors PaperOut()
	{
		if (!paperIn)
		{
			return errors.no_paper;
		}
		paperIn = false;
		return errors.not_set;
	}

	/// <summary>
	/// Line feed: the current line is done, typing goes on from the start of the next one.
	/// </summary>
	public errors PaperToNextPosition()
	{
		if (!paperIn)
		{
			return errors.no_paper;
		}
		lines.Add(line.ToString());
		line.Length = 0;
		return errors.not_set;
	}

	public void CarriageReturn()
	{
		if (paperIn)
		{
			lines.Add(line.ToString());
			line.Length = 0;
		}
	}

	public errors PressButtonAndType(int button)
	{
		if (button < 0 || button >= letters.Length)
		{
			return errors.no_such_button;
		}
		if (!paperIn)
		{
			return errors.no_paper;
		}
		char c = letters[button];
		line.Append(shift ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
		return errors.not_set;
	}

	public errors ReleaseButton(int button)
	{
		if (button < 0 || button >= letters.Length)
		{
			return errors.no_such_button;
		}
		return errors.not_set;
	}

	public void PressSpace()
	{
		if (paperIn)
		{
			line.Append(' ');
		}
	}

	public void ReleaseSpace()
	{
	}

	public void PressShift()
	{
		shift = true;
	}

	public void ReleaseShift()
	{
		shift = false;
	}

	/// <summary>
	/// Types the text one character at a time, waiting between characters a time halfway between
	/// the two delays (game time); a new line feeds the paper. Puts paper in first if there is none.
	/// </summary>
	public void TypeString(string text, float minDelay, float maxDelay)
	{
		StartCoroutine(TypeText(text, (minDelay + maxDelay) * 0.5f));
	}

	private IEnumerator TypeText(string text, float delay)
	{
		if (!paperIn)
		{
			PaperInit();
		}
		foreach (char c in text)
		{
			if (c == '\n')
			{
				PaperToNextPosition();
			}
			else
			{
				line.Append(c);
			}
			yield return new WaitForSeconds(delay);
		}
	}
}
