/*
 * Builds a language dropdown from Localization's valid languages and preselects the language
 * override stored in options. On selection it checks for a translation, saves the choice and
 * raises EventLanguageChanged. Init runs on every screen open and again when language fallbacks
 * are set, rebuilding the labels. Start briefly activates the dropdown template so its content
 * fitter can be refreshed.
 */
using Assets.Code.Audio;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Options;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
	public class LanguageWidgetBhv : UiScreenWidgetBhv
	{
		[SerializeField] private TMP_Dropdown m_dropdown;

		private LanguageDefinition[] m_availableLanguages;
		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();

			// The template is enabled just long enough for RefreshContentFitter to lay it out,
			// then hidden again.
			m_dropdown.template.gameObject.SetActive(true);
			
			RectTransform rt = m_dropdown.template.GetComponent<RectTransform>();
			UiUtils.RefreshContentFitter(rt);

			m_dropdown.template.gameObject.SetActive(false);
		}

		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();
			
			Init();
		}

		public void Init()
		{
			m_dropdown.ClearOptions();
			
			m_availableLanguages = Localization.Instance.GetValidLanguages();

			// With no languages the dropdown is left empty and no preselection happens.
			if (ArrayUtils.IsNullOrEmpty(m_availableLanguages))
			{
				Debug.LogError($"No available languages to choose from.", gameObject);
				return;
			}

			LanguageDefinition optionsLanguage = OptionsGame.Instance.LanguageOverride;

			int indexCurrent = 0;
			
			for (int i = 0; i < m_availableLanguages.Length; i++)
			{
				LanguageDefinition def = m_availableLanguages[i];
				string displayStr = GetLanguageDropdownText(def);
					
				m_dropdown.options.Add(new TMP_Dropdown.OptionData(displayStr));
				
				// Matched by string form rather than by reference; if nothing matches, index 0
				// stays selected.
				if (def.ToString() == optionsLanguage.ToString())
				{
					indexCurrent = i;
				}
			}

			m_dropdown.SetValueWithoutNotify(indexCurrent);
			m_dropdown.RefreshShownValue();
		}
		
		public void OnLanguageSelectionChanged(int index)
		{
			if (index < 0 || index >= m_availableLanguages.Length)
			{
				Debug.LogError($"Invalid dropdown index {index} for available languages (count: {m_availableLanguages.Length}).", gameObject);
				return;
			}
			
			LanguageDefinition selectedLang = m_availableLanguages[index];

			// A language without a valid translation is rejected before the click sound and the
			// save, so the stored option stays unchanged.
			if (!selectedLang.HasValidTranslation)
			{
				Debug.LogError($"Selected language \"{selectedLang}\" does not have a valid translation available.");
				return;
			}

			AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);

			// Reselecting the current language plays the click but saves nothing and raises no
			// event.
			if (!ReferenceEquals(OptionsGame.Instance.LanguageOverride, selectedLang))
			{
				OptionsGame.Instance.LanguageOverride = selectedLang;
				OptionsGame.SaveToJson();
				
				EventLanguageChanged.Trigger(selectedLang);
			}
		}

		/// <summary>
		/// Returns null for a null definition or an empty localization key; otherwise returns the
		/// localized display name.
		/// </summary>
		private static string GetLanguageDropdownText(LanguageDefinition def)
		{
			if (def == null)
			{
				return null;
			}
			
			string displayNameLocKey = def.DisplayNameLocKey;
			
			if (string.IsNullOrEmpty(displayNameLocKey))
			{
				return null;
			}
			else
			{
				return Localization.Instance.GetString(displayNameLocKey);
			}
		}

		public LanguageDefinition GetSelectedLanguage()
		{
			return m_availableLanguages[m_dropdown.value];
		}

		protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
			base.HandleEventLanguageFallbacksSet(obj);

			// Rebuilds the options so their labels reflect the newly set fallbacks.
			Init();
		}

		public void SelectDropdown()
		{
			EventSystem.current.SetSelectedGameObject(m_dropdown.gameObject);
		}
	}
}
