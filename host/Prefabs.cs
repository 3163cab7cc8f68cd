// The game's prefab files, made in code: those under Resources/Prefabs (loaded by path) and those that the
// scenes' serialized fields refer to.
using UnityEngine;
using UnityEngine.UI;

static class Prefabs
{
    public static Button PopupButton, SelectButton, ItemListButton;
    public static GameObject PriceObject, Field, ResultParts;
    public static DamageEffect DamageEffect;

    public static void Register()
    {
        using (Engine.Build())
        {
            Asset("Prefabs/InputManager", new GameObject("InputManager").AddComponent<InputManager>());
            Asset("Prefabs/GlobalCanvas", Ui.Child(null, "GlobalCanvas", 540, 960, 1080, 1920).AddComponent<Canvas>());
            Asset("Prefabs/NotchBGCanvas", Ui.Child(null, "NotchBGCanvas", 540, 960, 1080, 1920).AddComponent<Canvas>());
            var sound = new GameObject("SoundManager");
            sound.AddComponent<SoundManager>();
            for (int i = 0; i < 3; i++) sound.AddComponent<AudioSource>();
            Asset("Prefabs/SoundManager", sound.transform);
            Asset("Prefabs/FadeArea", Ui.Fader(null, "FadeArea"));
            Asset("Prefabs/MapObject", Ui.Image(null, "MapObject"));
            Asset("Prefabs/IconStatus", Ui.Image(null, "IconStatus"));
            Asset("Prefabs/PitfallMask", Ui.Image(null, "PitfallMask"));

            PopupButton = Asset("Assets/PopupButton", Ui.Button(null, "PopupButton", ""));
            SelectButton = Asset("Assets/SelectButton", Ui.Button(null, "SelectButton", ""));
            ItemListButton = Asset("Assets/ItemListButton", Ui.Button(null, "ItemListButton", ""));
            // The price text is the object itself (the item list window fills it while the list is still closed).
            PriceObject = Ui.Text(null, "Price").gameObject;
            Asset("Assets/PriceObject", PriceObject.transform);
            Field = Asset("Assets/Field", Ui.Image(null, "Field")).gameObject;
            DamageEffect = Asset("Assets/DamageEffect", Ui.Child(null, "DamageEffect").AddComponent<DamageEffect>());
            // A result row: its title and score appear one after the other.
            ResultParts = Ui.Child(null, "ResultParts");
            Ui.Text(ResultParts.transform, "Title").gameObject.SetActive(false);
            Ui.Text(ResultParts.transform, "Score").gameObject.SetActive(false);
            Asset("Assets/ResultParts", ResultParts.transform);
        }
    }

    // Registered once its tree is complete, so that all of it is an asset.
    static T Asset<T>(string path, T prefab) where T : Component
    {
        Engine.RegisterPrefab(path, prefab.gameObject);
        return prefab;
    }
}
