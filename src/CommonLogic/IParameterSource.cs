namespace Assets.Code.CommonLogic
{
	/// <summary>
	/// Interface for simple dynamic parameter lookup
	/// </summary>
	public interface IParameterSource
	{
		/// <summary>
		/// Check HasParameter or IsPopulated before GetParameter, since a missing name's result is
		/// up to the implementation.
		/// </summary>
		bool HasParameter(string name);
		void SetParameter(string name, IDynamicParameter param);
		IDynamicParameter GetParameter(string name);
		string[] GetParameterNames();
		bool IsPopulated { get; }
	}
}
