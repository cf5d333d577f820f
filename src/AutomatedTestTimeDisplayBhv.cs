using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using TMPro;
using UnityEngine;

/// <summary>
/// Displays the current time since the scene loaded. Static method provided for triggering it so we can enable it while debugging
/// the main menu and editing the scene.
/// </summary>
public class AutomatedTestTimeDisplayBhv : MonoBehaviour
{
    private static AutomatedTestTimeDisplayBhv m_instance;

    private TMP_Text m_text;

    private string m_additionalText = "";

    /// <summary>
    /// Stays hidden until EnableAutomatedTestTimeDisplay is called.
    /// </summary>
    void Start()
    {
        m_text = GetComponent<TMP_Text>();
        m_text.enabled = false;

        // The last instance to start becomes the target of the static enable call.
        m_instance = this;

        EventManager.AddListener<EventActorSetAnimationPause>(HandleEventSetAnimationPause);
    }

    private void Update()
    {
        // Text is rebuilt every frame only while it is visible.
        if (m_text != null && m_text.enabled)
        {
            m_text.text = "Test time: " + Time.time.ToString("F2") + "\n" + m_additionalText;
        }
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<EventActorSetAnimationPause>(HandleEventSetAnimationPause);
    }

    /// <summary>
    /// Does nothing if no instance has started yet.
    /// </summary>
    public static void EnableAutomatedTestTimeDisplay()
    {
        if (m_instance != null)
        {
            m_instance.m_text.enabled = true;
        }
    }

    private void HandleEventSetAnimationPause(EventActorSetAnimationPause evt)
    {
        // While animation is paused, the event's string is shown under the timer; it is cleared on
        // unpause.
        if (evt.m_setAsPaused)
        {
            m_additionalText = evt.m_displayString;
        }
        else
        {
            m_additionalText = "";
        }
    }
}
