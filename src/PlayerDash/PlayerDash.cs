/*
 * A plain class, not a component, that tracks a dash button's toggle state and a separate active
 * flag. The constructor takes the off sprite from the button's current image and loads the on
 * sprite from Resources, so it must be built while the button still shows its off look.
 * TogglePressed flips the pressed state and swaps the sprite to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerDash
        {
    [SerializeField]
    Sprite spriteButtonOn;
[SerializeField]
    Sprite spriteButtonOff;
    /// <summary>
    /// Set only through SetActive; it does not change the button's look.
    /// </summary>
    bool isActive;
    bool isPressed;

    Button buttonDash;

    public PlayerDash(Button buttonDash)
    {
        spriteButtonOn = Resources.Load<Sprite>("btn_dash_on");
        spriteButtonOff = buttonDash.GetComponent<Image>().sprite;

        this.buttonDash = buttonDash;
    }

    public void TogglePressed()
    {
        isPressed = !isPressed;
        Sprite sprite;
        if (isPressed)
        {
            sprite = spriteButtonOn;
        }
        else
        {
            sprite = spriteButtonOff;
        }

        this.buttonDash.GetComponent<Image>().sprite = sprite;
    }

    public void SetActive(bool flag)
    {
        this.isActive = flag;
    }

    public bool IsActive()
    {
        return isActive;
    }

    public bool IsPressed()
    {
        return isPressed;
    }
}
