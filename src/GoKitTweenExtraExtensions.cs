using UnityEngine;

using System;

/// <summary>
/// Shorthands for Go.to that tween a single Transform property and attach a completion callback.
/// </summary>
public static class GoKitTweenExtraExtensions {
	/// <summary>
	/// Smoothly changes transform position of a target GameObject from its current position to a given one. Tweens from the Transform.
	/// to go to worldspace, you have to set the position field if  >>use parent<< is enabled
	/// </summary>
	/// <param name="self">Self.</param>
	/// <param name="duration">Duration.</param>
	/// <param name="endValue">End value.</param>
	/// <param name="isRelative">If set to <c>true</c> is relative.</param>
	/// <param name="onComplete">On complete.</param>
	public static GoTween positionTo(this Transform self, float duration, Vector3 endValue, bool isRelative, Action<AbstractGoTween> onComplete) {
		// With isRelative, endValue is an offset from the current value rather than a target.
		return Go.to(self, duration, new GoTweenConfig().position(endValue, isRelative).onComplete(onComplete));
	}
		
	/// <summary>
	/// Smooths the local position to.
	/// </summary>
	/// <param name="self">Self.</param>
	/// <param name="duration">Duration.</param>
	/// <param name="endValue">End value.</param>
	/// <param name="isRelative">If set to <c>true</c> is relative.</param>
	/// <param name="onComplete">On complete.</param>
	public static GoTween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative, Action<AbstractGoTween> onComplete) {
		// Local position is measured from the parent, so the same endValue lands elsewhere if the
		// parent moves.
		return Go.to(self, duration, new GoTweenConfig().localPosition(endValue, isRelative).onComplete(onComplete));
	}

}
