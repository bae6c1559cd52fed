/*
 * Panel whose button has PuzzleCreator build the next puzzle.
 */
using UnityEngine;

public class UIPuzzleCompletedPanel : UIBaseWindow
{
	#region VISIBILITY METHODS
	private void ShowAfterAnimation()
	{
		
	}
	#endregion

	public void NextPuzzleButtonClicked()
	{
		PuzzleCreator.Instance.CreateNext();
	}
}
