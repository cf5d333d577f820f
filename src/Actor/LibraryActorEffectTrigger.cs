/*
 * Builds one ActorEffectTriggerDefinition for each text resource in the serialized database, from
 * its name and data, and calls Init on it before adding it to the library.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;


namespace Assets.Code.Actor
{
  public class LibraryActorEffectTrigger : Library<string, ActorEffectTriggerDefinition>
  {
    protected override void InitInternal()
    { 
      int resourceCount = m_ResourceDatabase.GetNumberOfResources();
      for (int i = 0; i < resourceCount; ++i)
      {
        ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
        ActorEffectTriggerDefinition actorEffectTriggerDefintion = new ActorEffectTriggerDefinition(resourceText.m_Name, resourceText.m_Data);
        actorEffectTriggerDefintion.Init();
        AddLibraryElement(actorEffectTriggerDefintion);
      }
    }

    protected override void DestroyInternal()
    {

    }

    public override IResourceDatabase GetResourceDatabase()
    {
      return m_ResourceDatabase;
    }

#pragma warning disable 0649
    [SerializeField]
    private ResourceDatabaseText m_ResourceDatabase;
#pragma warning restore 0649  
  }
}
