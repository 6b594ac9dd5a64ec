// Stand-in for the platform's data layer: query operatives, evaluated on the store's records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Data;

namespace Welririx.Core.Data
{
	/// <summary>How a value is compared.</summary>
	public enum ComparisonOperator
	{
		Equal,
		Greater,
		IsNull
	}

	/// <summary>How a condition joins the ones before it.</summary>
	public enum Concatinator
	{
		And,
		Or
	}

	/// <summary>A condition or ordering of a query.</summary>
	public abstract class DBOperative
	{
		/// <summary>How this joins the conditions before it.</summary>
		public Concatinator Join { get; protected set; }
	}

	/// <summary>The conditions (or orderings) of a query.</summary>
	public class DBOperativeCollection : List<DBOperative>
	{
	}

	/// <summary>A condition on, or an ordering by, a field named by its common ID.</summary>
	public class IDOperativeByCommonID : DBOperative
	{
		/// <summary>An ordering by the field.</summary>
		public IDOperativeByCommonID(string sModule, string sCommonId)
			: this(sModule, sCommonId, ComparisonOperator.Equal, null)
		{
		}

		/// <summary>The field equals the value.</summary>
		public IDOperativeByCommonID(string sModule, string sCommonId, object oValue)
			: this(sModule, sCommonId, ComparisonOperator.Equal, oValue)
		{
		}

		/// <summary>The field compares to the value by the operator.</summary>
		public IDOperativeByCommonID(string sModule, string sCommonId, ComparisonOperator eOperator, object oValue)
		{
			Module = sModule;
			CommonId = sCommonId;
			Operator = eOperator;
			Value = oValue;
		}

		public string Module { get; private set; }
		public string CommonId { get; private set; }
		public ComparisonOperator Operator { get; private set; }
		public object Value { get; private set; }
	}

	/// <summary>Conditions joined among themselves by one concatinator, and to the ones before by another.</summary>
	public class IDOpNestCollection : DBOperative
	{
		public IDOpNestCollection(DBOperativeCollection oOperatives, Concatinator eInner, Concatinator eOuter)
		{
			Operatives = oOperatives;
			Inner = eInner;
			Join = eOuter;
		}

		public DBOperativeCollection Operatives { get; private set; }
		public Concatinator Inner { get; private set; }
	}
}

namespace Welririx.Core.Query
{
	/// <summary>Evaluates operatives on a record whose fields are read by common ID.</summary>
	public static class OperativeEvaluator
	{
		/// <summary>Whether the record meets the conditions, joined by eWithin unless a nest says otherwise.</summary>
		public static bool Matches(IEnumerable<DBOperative> oOperatives, Concatinator eWithin, Func<string, object> oField)
		{
			bool? bResult = null;
			foreach (DBOperative oOperative in oOperatives)
			{
				IDOpNestCollection oNest = oOperative as IDOpNestCollection;
				bool bMatch = oNest != null ? Matches(oNest.Operatives, oNest.Inner, oField)
					: Compare((IDOperativeByCommonID)oOperative, oField(((IDOperativeByCommonID)oOperative).CommonId));
				Concatinator eJoin = oNest != null ? oNest.Join : eWithin;
				bResult = bResult == null ? bMatch : eJoin == Concatinator.Or ? bResult.Value || bMatch : bResult.Value && bMatch;
			}
			return bResult ?? true;
		}

		private static bool Compare(IDOperativeByCommonID oOperative, object oValue)
		{
			switch (oOperative.Operator)
			{
				case ComparisonOperator.IsNull:
					return oValue == null;
				case ComparisonOperator.Greater:
					return oValue != null && Comparer.Default.Compare(oValue, oOperative.Value) > 0;
				default:
					return Equals(oValue, oOperative.Value);
			}
		}

		/// <summary>The records in the order of the orderings' fields.</summary>
		public static IEnumerable<T> Order<T>(IEnumerable<T> oRecords, DBOperativeCollection oOrderBy, Func<T, string, object> oField)
		{
			IOrderedEnumerable<T> oOrdered = oRecords.OrderBy(oRecord => 0);
			foreach (IDOperativeByCommonID oOperative in oOrderBy)
			{
				oOrdered = oOrdered.ThenBy(oRecord => oField(oRecord, oOperative.CommonId), Comparer<object>.Default);
			}
			return oOrdered;
		}
	}
}

namespace Welririx.Core.Data.Mapping
{
	/// <summary>How far related objects are loaded.</summary>
	public enum MappingScope
	{
		Deep
	}
}
