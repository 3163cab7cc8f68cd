/*
 * Drives a full-screen fade with an Animator and a small state machine, reporting completion
 * through stored callbacks. FadeOut starts the fade-out animation at once. FadeIn only queues a
 * request, which Update starts after the fade-out has completed, either through the animation or
 * through fadeOutImmediate. GlobalFader creates one shared Fader from a Resources prefab under the
 * global canvas on first use and forwards calls to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Fader : MonoBehaviour
{
    enum Status
    {
        None,
        FadeInStart,
        FadeInComplete,
        FadeOutStart,
        FadeOutComplete,
    }
    /// <summary>
    /// Goes through FadeOutStart, FadeOutComplete, FadeInStart and FadeInComplete. Update advances
    /// it when the matching animation has played once.
    /// </summary>
    Status currentStatus;
    Animator animator;
    int fadeInHash;
    int fadeOutHash;

    Text title;

    bool isFadeInWaiting;
    UnityAction fadeOutCompleteAction;
    UnityAction fadeInCompleteAction;

    Animation anim;

    void Awake()
    {
        animator = GetComponent<Animator>();
        fadeInHash = Animator.StringToHash("Base Layer.FadeIn");
        fadeOutHash = Animator.StringToHash("Base Layer.FadeOut");

        title = GetComponentInChildren<Text>();
    }

    /// <summary>
    /// Does not animate yet. Update triggers the fade-in only when the status is FadeOutComplete,
    /// so a call made during a fade-out waits for it to finish.
    /// </summary>
    public void FadeIn(UnityAction action)
    {
        fadeInCompleteAction = action;
        isFadeInWaiting = true;
    }

    public void FadeOut(UnityAction action)
    {
        gameObject.SetActive(true);
        title.text = "";
        animator.SetTrigger("FadeOut");
        currentStatus = Status.FadeOutStart;
        fadeOutCompleteAction = action;
    }

    public void FadeOut(int currentFloorNum, UnityAction action)
    {
        gameObject.SetActive(true);
        // The title shows the dungeon name, with the basement floor number on a second line.
        title.text = DungeonGlobal.GetDungeonName() + "\n地下" + currentFloorNum + "階";
        animator.SetTrigger("FadeOut");
        currentStatus = Status.FadeOutStart;
        fadeOutCompleteAction = action;
    }

    /// <summary>
    /// Hides the fader without changing the status or any queued fade-in.
    /// </summary>
    public void FadeInImmediate()
    {
        gameObject.SetActive(false);
    }

    public void fadeOutImmediate()
    {
        gameObject.SetActive(true);
        currentStatus = Status.FadeOutComplete;
    }

    void Update()
    {
       

        var currentState = animator.GetCurrentAnimatorStateInfo(0);

        // Each callback runs once, because the status moves on before the callback is called.
        if (currentStatus == Status.FadeOutStart && currentState.fullPathHash == fadeOutHash && currentState.normalizedTime >= 1.0f)
        {
            currentStatus = Status.FadeOutComplete;
            fadeOutCompleteAction();
        }
        else if (currentStatus == Status.FadeInStart && currentState.fullPathHash == fadeInHash && currentState.normalizedTime >= 1.0f)
        {
            currentStatus = Status.FadeInComplete;
            fadeInCompleteAction();
        }

        // Checked after the completion checks, so a queued fade-in can start in the same frame the
        // fade-out finishes.
        if (currentStatus == Status.FadeOutComplete && isFadeInWaiting)
        {
            isFadeInWaiting = false;
            animator.SetTrigger("FadeIn");
            currentStatus = Status.FadeInStart;
        }
    }
}

public static class GlobalFader
{
    static Fader fader;

    /// <summary>
    /// The static constructor runs on the first use of GlobalFader, so the fader prefab is created
    /// lazily and only once.
    /// </summary>
    static GlobalFader()
    {
        fader = MonoBehaviour.Instantiate(Resources.Load<Fader>("Prefabs/FadeArea"));
        fader.transform.SetParent(GlobalData.GetCanvas().transform);
        var rectTransform = fader.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = Vector2.zero;
        // Centered on the canvas with a size delta of 2 on each axis.
        rectTransform.sizeDelta = Vector2.one * 2.0f;
    }

    public static void FadeIn(UnityAction action)
    {
        fader.FadeIn(action);
    }

    public static void FadeOut(UnityAction action)
    {
        fader.FadeOut(action);
    }

    public static void FadeInImmediate()
    {
        fader.FadeInImmediate();
    }

    public static void FadeOutImmediate()
    {
        fader.fadeOutImmediate();
    }
}
