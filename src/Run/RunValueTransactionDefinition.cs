/*
 * Defines a run value transaction parsed from its CSV block and, after Init, holds the
 * CostDefinition resolved from the cost library. Two definitions are equal when their ids match.
 */
using System;
using Assets.Code.Cost;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

using UnityEngine;

namespace Assets.Code.Run
{
	public class RunValueTransactionDefinition :
		SerializedLibraryElement<RunValueTransactionDefinition>,
		IEquatable<RunValueTransactionDefinition>
	{
		public readonly string m_StoreCostMultiplierId;
		
		public readonly RunValueType m_RunValueType;

		public readonly float m_TransactionAmount;
		
		private CostDefinition m_TransactionCost;
		public readonly string m_TransactionCostId;
		public readonly bool m_isDiscounted;

		public RunValueTransactionDefinition(string id, string csvText) : base(id)
		{
			CsvUtils.ParseText(csvText, id, this);
		}

		public void Init()
		{
			// Uses m_Id when no cost id was parsed, so the cost library must be filled before
			// Init.
			m_TransactionCost =
				SingletonMonoBehaviour<Library<string, CostDefinition>>.Instance.GetLibraryElement(m_TransactionCostId ?? m_Id);
		}

		/// <summary>
		/// Only a missing cost turns the result false; a null m_RunValueType is logged but the
		/// result stays true.
		/// </summary>
		public override bool Validate()
		{
			bool valid = true;
			
			if (m_RunValueType == null)
			{
				Debug.LogError("RunValueTransaction: " + m_Id + " Invalid m_RunValueType");
			}
			
			if (m_TransactionCost == null)
			{
				Debug.LogError("RunValueTransaction: " + m_Id + " m_TransactionCostId: " + m_TransactionCostId);
				valid = false;
			}

			return valid;
		}
		
		public bool Equals(RunValueTransactionDefinition runValueTransactionDefinition)
		{
			return m_Id == runValueTransactionDefinition.m_Id;
		}
		
		public CostDefinition TransactionCost => m_TransactionCost;
	}
}
