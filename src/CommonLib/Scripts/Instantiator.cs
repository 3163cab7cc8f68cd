/*
 * Clones an object and returns null when the clone isn't a T.
 */
using UnityEngine;

public class Instantiator:MonoBehaviour{

	public static T Do<T>(Object obj)where T:MonoBehaviour
	{
		return GameObject.Instantiate(obj) as T;
	}

}
