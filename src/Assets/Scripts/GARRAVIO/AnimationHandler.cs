/*
 * Starts an Animator trigger and keeps one callback that FinishAnimation runs later. Each
 * StartAnimation or SetCallback call replaces the stored callback.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// アニメーションから呼び出したい処理
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimationHandler : MonoBehaviour
{
    UnityAction callback;

    Animator animator;
    public void StartAnimation(string triggerName, UnityAction callback = null) {
        if (animator == null) {
            animator = GetComponent<Animator>();
        }
        // Passing no callback clears any earlier one, so FinishAnimation then does nothing.
        this.callback = callback;
        animator.SetTrigger(triggerName);
    }

    public void SetCallback(UnityAction callback) {
        this.callback = callback;
    }

    public void FinishAnimation() {
        if (callback != null) {
            callback();
        }
    }
}
