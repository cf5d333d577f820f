/*
 * Serializable selection wrapper for AudioSpamDelayType. It defaults to NONE, converts implicitly
 * from an enum value and can be rebuilt from JSON.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System;

namespace Assets.Code.Audio.Sfx {

    [Serializable]
    public class SelectionAudioSpamDelayType : SelectionCustomEnum<AudioSpamDelayType> {
        public SelectionAudioSpamDelayType() : this(AudioSpamDelayType.NONE) {
        }

        public SelectionAudioSpamDelayType(AudioSpamDelayType value) : base(value) {
        }

        public static implicit operator SelectionAudioSpamDelayType(AudioSpamDelayType enumVal)
            => new SelectionAudioSpamDelayType(enumVal);

        public static SelectionAudioSpamDelayType FromJson(JToken token) {
            // The stored selected name under SELECTED_NAME_ID is cast back to the enum. When Cast
            // returns null, NONE is used instead.
            AudioSpamDelayType type =
                CustomEnum<AudioSpamDelayType>.Cast(token[SELECTED_NAME_ID].Value<string>()) ??
                AudioSpamDelayType.NONE;
            return new SelectionAudioSpamDelayType(type);
        }
    }

}
