namespace Assets.Code.Loading
{
    /// <summary>
    /// NOTE: These are used in bitwise operations, so available states must be a power of 2
    /// </summary>
	public enum SceneCategories
	{
		/// <summary>
		/// Each value is one bit so that categories can be OR'd together.
		/// </summary>
		Unknown = 1 << 0,
		General = 1 << 1,
		Loading = 1 << 2,
		FrontEnd = 1 << 3,
		Driving = 1 << 4,
		Combat = 1 << 5,
		Inn = 1 << 6,
        /// <summary>
        /// AllGame contains Unknown, FrontEnd, Driving, Combat and Inn, giving 1+8+16+32+64 = 121;
        /// General and Loading are left out.
        /// </summary>
        AllGame = (1 << 0) | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 6)
    }
}
