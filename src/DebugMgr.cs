/*
 * Lets debug code advance enumerators from the keyboard: each registered key holds steppers that
 * all take one step when the key is pressed, and again every half second of unscaled time while it
 * stays held. Steppers that run out are dropped, and a key with none left is unregistered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Assets.Code.Utils;

public class DebugMgr : SingletonMonoBehaviour<DebugMgr> {
    static readonly float REPEAT_TIME = 0.5f;
    Dictionary<Key, List<EnumeratorStepper>> m_stepperMap = new Dictionary<Key, List<EnumeratorStepper>>();
    Dictionary<Key, float> m_timeSinceDown = new Dictionary<Key, float>();

    // Update is called once per frame
    void Update() {
        // Keys are collected here and removed after the loop, because m_stepperMap must not change
        // while its keys are being enumerated.
        List<Key> keysToRemove = new List<Key>();
        foreach (Key key in m_stepperMap.Keys) {
            if (Keyboard.current[key].wasPressedThisFrame) {
                StepKey(key, keysToRemove);
            } else if (Keyboard.current[key].isPressed) {
                m_timeSinceDown[key] += Time.unscaledDeltaTime;
                if (m_timeSinceDown[key] >= REPEAT_TIME) {
                    StepKey(key, keysToRemove);
                }
            }
        }
        foreach (Key key in keysToRemove) {
            m_stepperMap.Remove(key);
            m_timeSinceDown.Remove(key);
        }
    }

    void StepKey(Key key, List<Key> keysToRemove) {
        List<EnumeratorStepper> steppers = m_stepperMap[key];
        int ct = steppers.Count;
        // i advances only when the stepper survives, since RemoveAt shifts the next stepper into
        // slot i.
        for (int i = 0; i < ct; ) {
            if (!steppers[i].TakeStep()) {
                steppers.RemoveAt(i);
                --ct;
            } else {
                ++i;
            }
        }
        if (ct == 0) {
            keysToRemove.Add(key);
        }
        // Restarting the timer makes the next repeat come a full REPEAT_TIME after this step.
        m_timeSinceDown[key] = 0.0f;
    }

    public void IterateOnKeyPressed(IEnumerator enumerator, Key key) {
        if (!m_stepperMap.ContainsKey(key)) {
            m_stepperMap[key] = new List<EnumeratorStepper>();
            m_timeSinceDown[key] = 0.0f;
        }
        m_stepperMap[key].Add(enumerator.GetStepper());
    }

    /// <summary>
    /// The action runs on every press and repeat with no end, because DoActionOnIteration never
    /// finishes and so is never removed.
    /// </summary>
    public void OnKeyPressed(System.Action action, Key key) {
        IterateOnKeyPressed(DoActionOnIteration(action), key);
    }

    IEnumerator DoActionOnIteration(System.Action action) {
        while (true) {
            action();
            yield return null;
        }
    }
}
