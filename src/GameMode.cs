/*
 * Two difficulty modes; UpperPanel and itemlevel cast them to int to index MainMenu.LEVEL_PREFIX.
 */
using UnityEngine;

public enum GameMode{
	easy, hard
}
