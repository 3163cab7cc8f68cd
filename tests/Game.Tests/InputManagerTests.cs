using UnityEngine;
using Xunit;

[Collection("Engine")]
public class InputManagerTests
{
    // マウスのボタンを押して離すと Down → Pressed → Up → None と変わる
    [Fact]
    public void MouseTurnsIntoDownPressedUp()
    {
        InputManager input = new GameObject("input").AddComponent<InputManager>();
        Input.SetMouse(new Vector3(10, 20, 0), true);
        Engine.RunFrame(1 / 30f);
        Assert.True(input.IsDown());
        Assert.Equal(new Vector3(10, 20, 0), input.GetPosition());
        Engine.RunFrame(1 / 30f);
        Assert.True(input.IsPressed());
        Input.SetMouse(new Vector3(10, 20, 0), false);
        Engine.RunFrame(1 / 30f);
        Assert.True(input.IsUp());
        Engine.RunFrame(1 / 30f);
        Assert.Equal(InputManager.InputState.None, input.inputState);
        Object.Destroy(input.gameObject);
        Engine.RunFrame(1 / 30f);
    }

    // 指で触れても同じ順に変わる
    [Fact]
    public void TouchTurnsIntoDownPressedUp()
    {
        InputManager input = new GameObject("input").AddComponent<InputManager>();
        Input.SetTouch(true, new Vector2(5, 6));
        Engine.RunFrame(1 / 30f);
        Assert.True(input.IsDown());
        Engine.RunFrame(1 / 30f);
        Assert.True(input.IsPressed());
        Input.SetTouch(false, new Vector2(5, 6));
        Engine.RunFrame(1 / 30f);
        Assert.True(input.IsUp());
        Object.Destroy(input.gameObject);
        Engine.RunFrame(1 / 30f);
    }
}
