/*
 * Fires the Animator's "Show" trigger at a view position. Once the LevelUpShow state has run one
 * full pass, the object hides itself and calls the callback given to Show. Update polls the
 * animator every frame, and currentStatus makes the callback fire at most once per Show.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class LevelUpEffect : MonoBehaviour
{
    enum Status
    {
        None,
        Show
    }

    [SerializeField]
    Animator animator;
    int showHash;
    Status currentStatus = Status.None;

    UnityAction showAction;

    void Start()
    {
        showHash = Animator.StringToHash("Base Layer.LevelUpShow");
    }

    void Update()
    {
        var currentState = animator.GetCurrentAnimatorStateInfo(0);

        // normalizedTime reaches 1.0 at the end of the state's first pass.
        if (currentStatus == Status.Show && currentState.fullPathHash == showHash && currentState.normalizedTime >= 1.0f)
        {
            currentStatus = Status.None;

            gameObject.SetActive(false);
            showAction();
        }
    }

    public void Show(Vector2 viewPosition, UnityAction callback)
    {
        gameObject.SetActive(true);
        (transform as RectTransform).anchoredPosition = Utility.GetRawPosition(viewPosition, true);
        showAction = callback;
        currentStatus = Status.Show;
        animator.SetTrigger("Show");
    }
}
