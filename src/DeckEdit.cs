/*
 * Mode that switches straight to stage select on Start.
 */
using UnityEngine;

public class DeckEdit : ModeBase
{
	void Start()
	{
		Main.ChangeMode(Mode.SelectStage);
	}
}
