/*
 * Checks FMOD paths, GUIDs and handles, returning true with a null message on success and false
 * with a reason otherwise. Event names are checked for emptiness, then for an event or snapshot
 * prefix, then looked up in the runtime Studio system. An event reference is checked through its
 * GUID. VCA names get only the emptiness and prefix checks, with no lookup. The handle checks rely
 * on FMOD's own isValid, and two of them are extension methods on EventDescription and Bank.
 */
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace Assets.Code.Audio
{
    public static class AudioValidationUtils
    {
        public static bool ValidateEventName(string evt, out string errorMsg)
        {
            if (string.IsNullOrEmpty(evt))
            {
                errorMsg = "Event path must be non-empty.";
                return false;
            }

            if (!evt.StartsWith(AudioPathUtils.EVENT_PREFIX) && !evt.StartsWith(AudioPathUtils.SNAPSHOT_PREFIX))
            {
                errorMsg = $"Event \"{evt}\" needs a valid prefix.";
                return false;
            }

            // The lookup runs against RuntimeManager's Studio system, so an event passes only if a
            // loaded bank defines it.
            RESULT result = AudioSystemUtils.StudioSystem.lookupID(evt, out GUID guid);
            if (result != RESULT.OK || guid.IsNull)
            {
                errorMsg = $"No GUID for \"{evt}\" ({result}).";
                return false;
            }

            errorMsg = null;
            return true;
        }

        /// <summary>
        /// A non-null GUID still fails unless the Studio system can resolve it to a valid
        /// EventDescription.
        /// </summary>
        public static bool ValidateEventGuid(FMOD.GUID guid, out string errorMsg)
        {
            if (guid.IsNull)
            {
                errorMsg = "Event GUID cannot be null.";
                return false;
            }

            RESULT result = AudioSystemUtils.StudioSystem.getEventByID(guid, out EventDescription evtDesc);
            if (result != RESULT.OK || !evtDesc.isValid())
            {
                errorMsg = $"No {nameof(FMOD.Studio.EventDescription)} for GUID \"{guid}\" ({result}).";
                return false;
            }

            errorMsg = null;
            return true;
        }

        public static bool ValidateVcaName(string vca, out string errorMsg)
        {
            if (string.IsNullOrEmpty(vca))
            {
                errorMsg = "VCA path must be non-empty.";
                return false;
            }

            if (!vca.StartsWith(AudioPathUtils.VCA_PREFIX))
            {
                errorMsg = $"VCA \"{vca}\" needs a valid \"{AudioPathUtils.VCA_PREFIX}\" prefix.";
                return false;
            }

            errorMsg = null;
            return true;
        }

        /// <summary>
        /// The reference is judged by its GUID alone, and errorMsg keeps the message from
        /// ValidateEventGuid.
        /// </summary>
        public static bool ValidateEventReference(FMODUnity.EventReference eventRef, out string errorMsg)
        {
            if (!ValidateEventGuid(eventRef.Guid, out errorMsg))
            {
                return false;
            }

            errorMsg = null;
            return true;
        }

        public static bool ValidateEventInstance(EventInstance inst, out string errorMsg)
        {
            if (!inst.isValid())
            {
                errorMsg = "!EventInstance.isValid()";
                return false;
            }

            errorMsg = null;
            return true;
        }

        public static bool ValidateEventDescription(this EventDescription desc, out string errorMsg)
        {
            if (!desc.isValid())
            {
                errorMsg = "!EventDescription.isValid()";
                return false;
            }

            errorMsg = null;
            return true;
        }

        public static bool ValidateBank(this Bank bank, out string errorMsg)
        {
            if (!bank.isValid())
            {
                errorMsg = "!Bank.isValid()";
                return false;
            }

            errorMsg = null;
            return true;
        }

        public static bool ValidateBus(Bus bus, out string errorMsg)
        {
            if (!bus.isValid())
            {
                errorMsg = "!Bus.isValid()";
                return false;
            }

            errorMsg = null;
            return true;
        }
    }
}
