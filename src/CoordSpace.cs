/*
 * Coordinate space selector; viewport is zero, so it is the default.
 */
using UnityEngine;

public enum CoordSpace
{
	viewport,
	page,
	phase,
	OBJECT,
	parent
}
