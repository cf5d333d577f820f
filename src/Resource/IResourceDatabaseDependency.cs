namespace Assets.Code.Resource
{
    // identifies a resource database that depends on another resource database's dirty state. 
    public interface IResourceDatabaseDependency
    {
        /// <summary>
        /// Once the dependent database's dirty state has been handled, reset it so the same change
        /// is not processed twice.
        /// </summary>
        public bool GetIsDependentResourceDatabaseDirty();
        public void ResetIsDependentResourceDatabaseDirty();
    }
}
