/*
 * Declares shared enums for playback direction, when to disable or enable a target afterwards, and
 * which input event starts playback.
 */
using UnityEngine;

namespace AnimationOrTween {
	/// <summary>
	/// Reverse and Forward are -1 and 1, the same numbers DisableCondition uses for its reverse and
	/// forward cases.
	/// </summary>
	public enum Direction{
		Reverse = -1,
		Toggle = 0,
		Forward = 1
	}

	public enum DisableCondition{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1
	}

	public enum EnableCondition{
		DoNothing = 0,
		EnableThenPlay = 1
	}

	public enum Trigger{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse
	}
}
