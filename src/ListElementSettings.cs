/*
 * Holds the two display options passed to each list element on creation.
 */
using UnityEngine;

public class ListElementSettings
{
	public bool showPoints;
	public bool useFlipsNotMoves;

	public ListElementSettings(bool _showPoints, bool _useFlipsNotMoves = true)
	{
		showPoints = _showPoints;
		useFlipsNotMoves = _useFlipsNotMoves;
	}
}
