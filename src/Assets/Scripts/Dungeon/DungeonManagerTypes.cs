/*
 * Adds to DungeonManager a controller-state enum and a coroutine delegate type for damage actions
 * that take completion callbacks.
 */
using UnityEngine;
using UnityEngine.Events;

public partial class DungeonManager : MonoBehaviour
{
	enum ControllerState
    {
        None,
        DirectionChagne,
    };

	delegate System.Collections.IEnumerator CDamageAction(
					Character actor,
					Character target,
					int damage,
					UnityAction callback,
					UnityAction turnEndCallback);
}
