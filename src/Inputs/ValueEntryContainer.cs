/*
 * Time-ordered lists of timestamped values replayed against Time.time. Update consumes each entry
 * whose time has been reached and returns the consumed values. value reports the latest consumed
 * entry, and IsExhausted reports when none remain. AxisEntryContainer holds float axis samples and
 * PointerEntryContainer holds pointer samples; each overrides Lerp to blend two samples.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Inputs
{

    [Serializable]
    public class ValueEntryContainer<T, V>
        where T : BaseInputEntry<V>
    {
        /// <summary>
        /// Must be sorted by ascending time, because Update stops at the first entry still in the
        /// future.
        /// </summary>
        public List<T> entries = new List<T>();

        /// <summary>
        /// Number of entries consumed so far, which is also the index of the next entry waiting to
        /// come due.
        /// </summary>
        protected int m_currentIndex = 0;

        [JsonIgnore]
        public virtual V value
        {
            get
            {
                // With no entries, or none consumed yet, this gives default(V), for example 0 for
                // an axis.
                if (entries.Count == 0 || m_currentIndex <= 0)
                {
                    return default;
                }

                // This returns the most recent entry that Update has consumed, so no entry reads early.
                if (m_currentIndex < entries.Count)
                {
                    return entries[m_currentIndex - 1].Value;
                }
                else
                {
                    // Reached once every entry is consumed, when the index equals Count; this is
                    // the same entry that index - 1 would select.
                    return entries[entries.Count - 1].Value;
                }
            }
        }

        public List<V> Update()
        {
            List<V> valuesUpdated = new List<V>();

            // Uses >=, so an entry stamped exactly now is consumed. Example: with times 0.5, 1.0
            // and 2.0 at Time.time 1.0, it returns the first two values and the index becomes 2.
            while (m_currentIndex < entries.Count && Time.time >= entries[m_currentIndex].Time)
            {
                valuesUpdated.Add(entries[m_currentIndex].Value);
                m_currentIndex++;
            }

            return valuesUpdated;
        }

        /// <summary>
        /// Ignores the playback position and returns the final recorded value even if that entry is
        /// not yet due.
        /// </summary>
        public V GetLastValue()
        {
            if (entries.Count == 0)
            {
                return default;
            }
            return entries[entries.Count - 1].Value;
        }

        public bool IsExhausted()
        {
            return m_currentIndex >= entries.Count;
        }

        protected virtual V Lerp(V from, V to, float progress)
        {
            // The base blend returns default(V); the subclasses below override it.
            return default(V);
        }
    }

    [Serializable]
    public class AxisEntryContainer : ValueEntryContainer<BaseInputEntry<float>, float>
    {
        protected override float Lerp(float from, float to, float progress)
        {
            // Mathf.Lerp clamps progress to 0..1. Example: from 0 to 10 at progress 0.25 gives
            // 2.5.
            return Mathf.Lerp(from, to, progress);
        }
    }

    /// <summary>
    /// Plain pointer sample with public mutable fields. Its own time field is separate from the
    /// entry Time that controls playback.
    /// </summary>
    [System.Serializable]
    public struct SerializablePointerInput
    {
        public float x;
        public float y;
        public float time;
        public SerializableButtonValues leftButton;
        public SerializableButtonValues rightButton;
        public SerializableButtonValues middleButton;

        public SerializablePointerInput(float x, float y, float time, SerializableButtonValues leftButton,
            SerializableButtonValues rightButton, SerializableButtonValues middleButton)
        {
            this.x = x;
            this.y = y;
            this.time = time;
            this.leftButton = leftButton;
            this.rightButton = rightButton;
            this.middleButton = middleButton;
        }

        public override string ToString()
        {
            // Example output: "x:10, y:20, time:1.5, leftButton:wasPressed:True,
            // wasReleased:False, isDown:True, …".
            return $"{nameof(x)}:{x}, {nameof(y)}:{y}, {nameof(time)}:{time}, {nameof(leftButton)}:{leftButton}, " +
                   $"{nameof(rightButton)}:{rightButton}, {nameof(middleButton)}:{middleButton}";
        }


        [System.Serializable]
        public struct SerializableButtonValues
        {
            public bool wasPressed;
            public bool wasReleased;
            public bool isDown;

            public SerializableButtonValues(bool wasPressed, bool wasReleased, bool isDown)
            {
                this.wasPressed = wasPressed;
                this.wasReleased = wasReleased;
                this.isDown = isDown;
            }

            public override string ToString()
            {
                return $"{nameof(wasPressed)}:{wasPressed}, {nameof(wasReleased)}:{wasReleased}, {nameof(isDown)}:{isDown}";
            }
        }
    }

    [Serializable]
    public class PointerEntryContainer : ValueEntryContainer<BaseInputEntry<SerializablePointerInput>, SerializablePointerInput>
    {
        /// <summary>
        /// Only the position is blended; the result has time 0 and all button flags false, so
        /// button states are never interpolated.
        /// </summary>
        protected override SerializablePointerInput Lerp(SerializablePointerInput from, SerializablePointerInput to, float progress)
        {
            Vector2 fromPos = new Vector2(from.x, from.y);
            Vector2 toPos = new Vector2(to.x, to.y);
            Vector2 newPos = Vector2.Lerp(fromPos, toPos, progress);

            return new SerializablePointerInput(newPos.x, newPos.y, 0, new SerializablePointerInput.SerializableButtonValues(),
                new SerializablePointerInput.SerializableButtonValues(), new SerializablePointerInput.SerializableButtonValues());
        }
    }
}
