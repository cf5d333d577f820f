/*
 * Unity component whose trigger enter, trigger exit and per-frame update callbacks all do nothing.
 */
using UnityEngine;

public class IntersectionOptionAutodriveBhv : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
    }

    private void OnTriggerExit(Collider other)
    {
    }

    public void Update()
    {
    }
}
