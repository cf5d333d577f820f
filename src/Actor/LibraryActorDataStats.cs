/*
 * Loads actor stat definitions from CSV and then runs four post-load stages over every loaded
 * definition, one for each library it depends on: dot, affinity relationship, overstress and inn.
 * Each stage runs right away in InitInternal if its library has already finished initialising.
 * Otherwise it runs later, when an EventLibraryLoaded for that library's type arrives. A boolean
 * flag per stage stops it from running twice, and DestroyInternal clears the flags so a later
 * reinit repeats every stage.
 */
using Assets.Code.Affinity;
using Assets.Code.Data;
using Assets.Code.Dot;
using Assets.Code.Events;
using Assets.Code.Inn;
using Assets.Code.Library;
using Assets.Code.Stress;
using Assets.Code.Utils;


namespace Assets.Code.Actor
{
  public class LibraryActorDataStats : LibraryDataContainerCsv<ActorDataStats>
  {
    /// <summary>
    /// The base class receives a factory that builds one ActorDataStats from each parsed id and its
    /// CSV text.
    /// </summary>
    public LibraryActorDataStats() : base((parseId, csvText) => { return new ActorDataStats(parseId, csvText); })
    {

    }

    protected override void InitInternal()
    {
      //Must call base first, actor stats requires other libraries to init
      base.InitInternal();

      if (Library.Library<string, DotDefinition>.Instance.IsInitializationFinished())
      {
        PostDotLibraryLoadInit();
      }

      if (Library.Library<string, AffinityRelationshipDefinition>.Instance.IsInitializationFinished())
      {
        PostAffinityRelationshipLibraryLoadInit();
      }

      if (Library.Library<string, OverstressDefinition>.Instance.IsInitializationFinished())
      {
        PostOverstressLibraryLoadInit();
      }
      if (Library.Library<string, InnDefinition>.Instance.IsInitializationFinished())
      {
        PostInnLibraryLoadInit();
      }

      // The listener is added after the immediate checks. A dependency that finishes later reaches
      // its stage through OnLibraryLoad, and a stage that already ran is skipped by its flag.
      EventManager.AddListener<EventLibraryLoaded>(OnLibraryLoad);
    }

    protected override void DestroyInternal()
    {
      base.DestroyInternal();

      // Clearing the flags lets the next init run each post-load stage again over the newly built
      // definitions.
      m_IsPostDotLibraryLoadInitialized = false;
      m_IsPostAffinityRelationshipLoadInitialized = false;
      m_IsPostOverstressLibraryLoadInitialized = false;
      m_IsPostInnLibraryLoadInitialized = false;

      // Unsubscribing stops events arriving after destroy from running stages over a torn-down
      // library.
      EventManager.RemoveListener<EventLibraryLoaded>(OnLibraryLoad);
    }

    /// <summary>
    /// Runs the matching post-load stage when a dependent library finishes after this one initialised.
    /// </summary>
    private void OnLibraryLoad(EventLibraryLoaded evnt)
    {
      if (evnt.m_LibraryType == typeof(LibraryDot))
      {
        PostDotLibraryLoadInit();
      }

      if (evnt.m_LibraryType == typeof(LibraryAffinityRelationship))
      {
        PostAffinityRelationshipLibraryLoadInit();
      }

      if (evnt.m_LibraryType == typeof(LibraryOverstress))
      {
        PostOverstressLibraryLoadInit();
      }

      if (evnt.m_LibraryType == typeof(LibraryInn))
      {
        PostInnLibraryLoadInit();
      }
    }

    private void PostDotLibraryLoadInit()
    {
      if (!m_IsPostDotLibraryLoadInitialized)
      {
        // When the debug preference is set, validation is skipped but the flag is still set, so
        // the stage is not attempted again until the next destroy.
        if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
        {
          foreach(var actorStatsDefintion in GetLibraryElements())
          {
            actorStatsDefintion.PostDotLibraryLoadValidate();
          }
        }
        m_IsPostDotLibraryLoadInitialized = true;
      }
    }

    private void PostAffinityRelationshipLibraryLoadInit()
    {
      if (!m_IsPostAffinityRelationshipLoadInitialized)
      {
        foreach (var actorStatsDefintion in GetLibraryElements())
        {
          actorStatsDefintion.PostAffinityRelationshipLibraryLoadInit();
        }

        m_IsPostAffinityRelationshipLoadInitialized = true;
      }
    }

    private void PostOverstressLibraryLoadInit()
    {
      if (!m_IsPostOverstressLibraryLoadInitialized)
      {
        foreach (var actorStatsDefintion in GetLibraryElements())
        {
          actorStatsDefintion.PostOverstressLibraryLoadInit();
        }

        m_IsPostOverstressLibraryLoadInitialized = true;
      }
    }

    private void PostInnLibraryLoadInit()
    {
      if (!m_IsPostInnLibraryLoadInitialized)
      {
        foreach (var actorStatsDefintion in GetLibraryElements())
        {
          actorStatsDefintion.PostInnLibraryLoadInit();
        }

        m_IsPostInnLibraryLoadInitialized = true;
      }
    }

    //We destroy and reinit this library. Keep track of if we already ran post init code
    private bool m_IsPostDotLibraryLoadInitialized = false;
    private bool m_IsPostAffinityRelationshipLoadInitialized = false;
    private bool m_IsPostOverstressLibraryLoadInitialized = false;
    private bool m_IsPostInnLibraryLoadInitialized = false;
  }
}
