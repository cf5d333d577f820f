/*
 * Dirty-flag update contract: UpdateResources takes a force flag, changed asset paths and changed
 * inspector instance ids, and PostUpdateResources is a separate call.
 */
using System.Collections.Generic;

namespace Assets.Code.Resource
{
    public interface IResourceDatabaseUpdate
    {
        public bool GetIsDirty();
        public void SetIsDirty();
        public void UpdateResources(bool forceUpdate, List<string> changedAssetPaths, HashSet<int> changedInInspectorInstanceIds);
        public void PostUpdateResources();
    }
}
