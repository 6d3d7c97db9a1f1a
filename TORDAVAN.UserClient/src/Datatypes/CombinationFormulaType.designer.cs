namespace TORDAVAN.UserClient.Datatypes
{
    using System;
    using VELNENEX.Core;
    using System.Collections.Generic;
    using TORDAVAN.UserClient.MeasurementCombination.Formulas;

    public partial class CombinationFormulaType : VELNENEX.Core.Singleton
	{
		public const string _ClassIDString = "87e88b87-b28a-4abe-b0d7-02a1446a4b98";

		new public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("87e88b87-b28a-4abe-b0d7-02a1446a4b98");
        public static readonly ObjectID Addition = new ObjectID("425d5799-4f2e-416c-b8ca-f90c734150cd");
        public static readonly ObjectID Subtraction = new ObjectID("060989c7-7e85-40f1-87da-a0d8850ca835");
        public static readonly ObjectID Division = new ObjectID("bc0be066-bfad-4d6f-94f2-0b8a4069feaa");
        public static readonly ObjectID Average = new ObjectID("ab7547b9-e545-4740-9b8e-183df083c898");
        public static readonly ObjectID Custom = new ObjectID("e3eab1f2-8ad8-4b16-9b60-57b1159f30df");

        private static readonly Dictionary<ObjectID, PrebuiltFormula> PrebuiltFormulaByType =
            new Dictionary<ObjectID, PrebuiltFormula>()
            {
                { Addition, PrebuiltFormula.Addition },
                { Subtraction, PrebuiltFormula.Subtraction },
                { Division, PrebuiltFormula.Ratio },
                { Average, PrebuiltFormula.Average },
                { Custom, PrebuiltFormula.None }
            };

        /// <summary>
        /// Instance constructor.
        /// </summary>
        public CombinationFormulaType(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Utility method to convert an CombinationFormulaType object to PrebuiltFormula enum.
        /// </summary>
        /// <param name="id">Type of formula</param>
        /// <returns></returns>
        public static PrebuiltFormula Convert(ObjectID id)
        {
            if(PrebuiltFormulaByType.ContainsKey(id))
            {
                return PrebuiltFormulaByType[id];
            }
            throw new ArgumentException("Unknown CombinationFormulaType object. Cannot convert to enum.");
        }
    }
}
