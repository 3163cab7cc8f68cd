using UnityEngine;

/// <summary>
/// デバッグ用のセーブ・ロードポップアップ
/// </summary>
public class DebugSaveAndLoadPopup : MonoBehaviour
{
}
