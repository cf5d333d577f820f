using System;

namespace Assets.Code.CommonLogic
{
	/// <summary>
	/// Interface for simple dynamic comparison.
	/// </summary>
	public interface IDynamicParameter
	{
		/// <summary>
		/// Name is used as the lookup key in an IParameterSource.
		/// </summary>
		string Name { get; set; }

		void SetValue(object value);

		/// <summary>
		/// Value types are boxed on every get and set.
		/// </summary>
		object GetValue();      // boxing until the building stops!

		/// <summary>
		/// Returns an int comparison result, with the source available to resolve parameters by
		/// name.
		/// </summary>
		int Evaluate(IDynamicParameter otherParameter, IParameterSource parameterSource);

		bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode);

		Type ValueType { get; }

		string ToString();	// for serialization
	}
}
