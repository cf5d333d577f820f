/*
 * Wraps one FMOD Studio bank: the names derived from its path, loading its metadata through
 * RuntimeManager, loading its sample data, and a coroutine that unloads the sample data. The
 * expected order is construct, then LoadMetadata, then LoadSampleData, then UnloadSampleDataAsync.
 * Until LoadMetadata succeeds, m_bank is a default handle, and queries against it fail or report
 * an error state.
 */
using System;
using System.Collections;
using Assets.Code.Utils;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using RedExternal;

namespace Assets.Code.Audio.Banks
{
	public class BankData
	{
		public readonly string m_name;
		public readonly string m_nameNoDlcSubfolder;
		public readonly string m_nameNoDlcSubfolderOrSuffix;
		public Bank m_bank;

		public BankData(
			string bankName,
			string dlcName)
		{
			m_name = bankName;
			// The DLC subfolder is trimmed first. The DLC suffix is then trimmed from that result,
			// not from the raw name.
			m_nameNoDlcSubfolder = AudioBankUtils.TrimDlcSubfolderFromBankName(bankName);
			m_nameNoDlcSubfolderOrSuffix = AudioBankUtils.TrimDlcSuffixFromBankName(m_nameNoDlcSubfolder, dlcName);
			m_bank = new Bank();
		}

		public bool LoadMetadata()
		{
			if (string.IsNullOrEmpty(m_name))
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Can't init BankData with empty path.");
				return false;
			}

			Bank bank;
			// Exceptions from loading are caught and reported as false. On every failure path
			// m_bank keeps its previous handle, because it is assigned only after validation.
			try
			{
				RuntimeManager.LoadBank(m_name, false);
				bank = RuntimeManager.GetLoadedBank_TalbeVik(m_name);
				if (!bank.isValid())
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get valid Bank handle for \"{m_name}\".");
					return false;
				}
			}
			catch (Exception e)
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't load {nameof(Bank)} metadata for \"{m_name}\" ({e}).");
				return false;
			}

			m_bank = bank;

			return true;
		}

		private LOADING_STATE SampleLoadingState
		{
			get
			{
				// A state that can't be read is mapped to ERROR, which makes
				// CanSampleDataBeUnloaded false.
				if (!AudioBankUtils.TryGetSampleDataLoadingState(m_bank, out LOADING_STATE loadingState))
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get LOADING_STATE for \"{m_name}\".");
					return LOADING_STATE.ERROR;
				}

				return loadingState;
			}
		}

		public bool CanSampleDataBeUnloaded
		{
			get
			{
				// Can't unload if it's unloaded already or is unloading.
				LOADING_STATE loadingState = SampleLoadingState;
				// Only LOADING and LOADED count. UNLOADED, UNLOADING and ERROR all return false.
				return loadingState == LOADING_STATE.LOADING ||
				       loadingState == LOADING_STATE.LOADED;
			}
		}

		/// <summary>
		/// Returns true when the data is already loaded or loading, when the load call succeeds,
		/// and when FMOD reports ERR_EVENT_ALREADY_LOADED. If the state can't be read, a load is
		/// still attempted.
		/// </summary>
		public bool LoadSampleData()
		{
			// Do nothing if the sample data is already loaded/loading, but always log this.
			if (CanSampleDataBeUnloaded)
			{
				RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Bank sample data for \"{m_name}\" is already loaded or loading.");
				return true;
			}

			RESULT result = m_bank.loadSampleData();
			if (result != RESULT.OK)
			{
				if (result == RESULT.ERR_EVENT_ALREADY_LOADED)
				{
					RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Sample data is already loaded for bank \"{m_name}\".");
					return true;
				}

				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't load sample data for bank \"{m_name}\" ({result}).");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Counts every valid instance that is playing, across all event descriptions in this bank.
		/// </summary>
		private int GetPlayingInstanceCount()
		{
			int playingCount = 0;
			EventDescription[] eventDescriptions = AudioBankUtils.GetBankEventDescriptions(m_bank);
			if (!ArrayUtils.IsNullOrEmpty(eventDescriptions))
			{
				foreach (EventDescription eventDescription in eventDescriptions)
				{
					EventInstance[] eventInstances = AudioEventUtils.GetEventInstances(eventDescription);
					if (!ArrayUtils.IsNullOrEmpty(eventInstances))
					{
						foreach (EventInstance eventInstance in eventInstances)
						{
							if (eventInstance.isValid() && AudioEventUtils.IsInstancePlaying(eventInstance))
							{
								++playingCount;
							}
						}
					}
				}
			}

			return playingCount;
		}

		/// <summary>
		/// Releases each instance through AudioMgr. A failed release is logged, and the loop
		/// carries on with the remaining instances.
		/// </summary>
		private void ReleaseEventInstances(bool allowFadeout)
		{
			EventDescription[] eventDescriptions = AudioBankUtils.GetBankEventDescriptions(m_bank);
			if (!ArrayUtils.IsNullOrEmpty(eventDescriptions))
			{
				foreach (EventDescription eventDescription in eventDescriptions)
				{
					EventInstance[] eventInstances = AudioEventUtils.GetEventInstances(eventDescription);
					if (!ArrayUtils.IsNullOrEmpty(eventInstances))
					{
						foreach (EventInstance eventInstance in eventInstances)
						{
							if (!AudioMgr.Instance.Release(eventInstance, allowFadeout))
							{
								string eventName = AudioEventUtils.GetEventName(eventInstance);
								RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't release event instance \"{eventName}\" during bank unload.");
							}
						}
					}
				}
			}
		}

		// NOTE: This doesn't immediately cause the bank's sample data to become unavailable. It needs to unload first.
		public IEnumerator UnloadSampleDataAsync()
		{
			// Release all the event instances while allowing fadeout, since the next call will stop any that remain.
			ReleaseEventInstances(true);

			// Wait window for instances to stop playing.
			while (true)
			{
				// Checks once per frame. There is no timeout, so the coroutine waits here until no
				// instance in the bank reports playing.
				if (GetPlayingInstanceCount() == 0)
				{
					break;
				}

				yield return null;
			}

			// Attempt unload.
			while (true)
			{
				// The unload is requested again each frame until the state reads UNLOADED or
				// ERROR. Any non-OK result ends the coroutine without the success log.
				RESULT result = m_bank.unloadSampleData();
				if (result != RESULT.OK)
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't unload sample data for bank \"{m_name}\" ({result}).");
					yield break;
				}

				// Get loading state. If unloaded or errored, stop; otherwise, repeat.
				result = m_bank.getSampleLoadingState(out LOADING_STATE loadingState);
				if (result != RESULT.OK)
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get sample loading state for bank \"{m_name}\" during sample unloading ({result}).");
					yield break;
				}

				if (loadingState == LOADING_STATE.UNLOADED ||
				    loadingState == LOADING_STATE.ERROR)
				{
					break;
				}

				// Repeat unload attempt.
				yield return null;
			}

			// Report success.
			RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Finished async unload of sample data for \"{m_name}\".");
		}
	}
}
