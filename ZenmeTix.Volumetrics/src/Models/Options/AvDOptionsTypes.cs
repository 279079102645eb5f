/*
 * Declares option enums and small structs for the volumetric options models. Both enums are backed
 * by int, with members numbered from zero in declaration order, so reordering members changes
 * their numeric values.
 */
namespace ZenmeTix.Volumetrics.Models.Options
{
	public class AvDOptionsTypes
	{
		public enum WaterContactSample: int { ProdArea, ColumnHeight, Contacts, PercentFill, GRV, ContactsColumnHeight }



		public enum SecondaryHCProductEnum: int { SolutionGas, CondensateFromFreeGas, CondensateFromSolutionGas }
		public struct ExpectedProducts
		{
			public bool Oil;
			public bool Gas;
			public bool SolutionGas;
			public bool SolutionGasCondensate;
			public bool Condensate;
		}

		public struct NetToGrossCorrelation
		{
			public bool NetToGrossCorrelated;
			public double CorrelationCoefficient;
		}
	}
}
