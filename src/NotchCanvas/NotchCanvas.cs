/*
 * An empty behaviour whose Start and Update do nothing.
 */
using UnityEngine;


public class NotchCanvas : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }
}
