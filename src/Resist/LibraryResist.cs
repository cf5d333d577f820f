/*
 * Builds the resist library from a text resource database, turning each resource's name and data
 * into a ResistDefinition keyed by its id. It also offers a lookup from an actor stat type to a
 * matching resist.
 */
namespace Assets.Code.Resist {
    using Actor;
    using Library;
    using Resource;
    using Utils;

    public class LibraryResist : Library<string, ResistDefinition> {
        public ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal() {
            var resourceCount = this.m_ResourceDatabase.GetNumberOfResources();
            for (var i = 0; i < resourceCount; i++) {
                var resource = this.m_ResourceDatabase.GetResourceAtIndex(i);

                var libraryElement = new ResistDefinition(resource.m_Name, resource.m_Data);
                // Each definition is initialised before it is added, so stored elements are ready
                // to use.
                libraryElement.Init();

                this.AddLibraryElement(libraryElement);
            }
        }

        public override IResourceDatabase GetResourceDatabase() { return this.m_ResourceDatabase; }

        /// <summary>
        /// Scans the library in order and returns the first resist whose actor stat type matches,
        /// or null when none does.
        /// </summary>
        public static ResistDefinition GetResistFromActorStatType(ActorStatType actorStatType) {
            ResistDefinition foundResist = null;
            var count = LibraryResist.s_instance.GetNumberOfLibraryElements();
            for (var i = 0; i < count; i++) {
                var resist = LibraryResist.s_instance.GetLibraryElementAtIndex(i);
                if (resist.m_ActorStatType == actorStatType) {
                    foundResist = resist;
                    break;
                }
            }

            return foundResist;
        }
    }
}
