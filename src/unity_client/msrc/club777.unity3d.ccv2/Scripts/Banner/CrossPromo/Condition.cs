/*
 * Targeting condition tree. An OPERATOR node combines child validators with AND or OR, and a PARAM
 * node combines ConditionParam comparisons in the same way. Nodes can nest, because Condition
 * itself implements IConditionValidator.
 */
namespace CrossPromo
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;

	public class Condition : IConditionValidator
	{
		/// <summary>
		/// Defaults to OPERATOR, the enum's zero value.
		/// </summary>
		public Type type;
		/// <summary>
		/// Defaults to null; with neither AND nor OR set, every child is evaluated but the list
		/// still yields false.
		/// </summary>
		public Operation op;
		public List<IConditionValidator> conditionParams = new List<IConditionValidator> ();
		public List<IConditionValidator> conditions = new List<IConditionValidator> ();

		public Condition()
		{}

		/// <summary>
		/// Only the list matching the node type is read: OPERATOR reads conditions, PARAM reads
		/// conditionParams, and the other list is ignored.
		/// </summary>
		public bool IsValid()
		{
			if (type == Type.OPERATOR) {
					return IsValid (this.conditions);
			} else if (type == Type.PARAM) {
					return IsValid (this.conditionParams);
			} else {
				return false;
			}
		}

		/// <summary>
		/// An empty list gives false under both AND and OR, because the loop never runs. A null
		/// child gives false at once. OR returns true on the first passing child. AND logs and
		/// returns false on the first failing child, and returns true once the count reaches the
		/// list size; three passing children give counts 1, 2, 3 and true. Any exception is logged
		/// and gives false.
		/// </summary>
		private bool IsValid(List<IConditionValidator> itemList){

			try
			{
				int validCounter = 0;

				foreach (IConditionValidator item in itemList)
				{
					if(item == null){
						return false;
					}

					bool conditionResult = item.IsValid();

					if(op == Operation.OR){
						if(conditionResult){
							return true;
						}
					}else if(op == Operation.AND){
						if(!conditionResult){
							// The failing item's ToString is logged; ConditionParam overrides it
							// to show its parameter name, operator and value.
							Logger.Info("Condition failed at " + item.ToString());
							return false;
						}else{
							validCounter++;
						}

						if(validCounter == itemList.Count){
							return true;
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("MHXP Error: " + e.Message);
			}

			return false;
		}
			
		public sealed class Operation : EnumBase<Operation, int>
		{
			private Operation(int Value, string Name): base(Value, Name) { }
			
			public static readonly Operation AND = new Operation(1, "AND");
			public static readonly Operation OR = new Operation(2, "OR");
			
			public static IEnumerable<Operation> All { get { return EnumBase<Operation, int>.All; } }
			
			/// <summary>
			/// The input is upper-cased, then each element is compared with the result of the
			/// explicit string cast; null comes back when no element compares equal.
			/// </summary>
			public static Operation GetEnum(string str){
				foreach (Operation element in All){
					if(element == (Operation)str.ToUpper()){
						return element;
					}
				}
				return null;
			}
			public static explicit operator Operation (string str){
				return Parse(str);
			}
		}

		public enum Type
		{
			OPERATOR		= 0, // can have conditions inside.
			PARAM			= 1 // can have comparison inside like users.washCount >= 3
		}
	}
}
