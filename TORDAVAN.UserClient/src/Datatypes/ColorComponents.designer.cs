namespace TORDAVAN.UserClient.Datatypes
{
	using VELNENEX.Core;

	public partial class ColorComponents: VELNENEX.Core.Singleton
	{
		public const string _ClassIDString = "7e4117e5-4711-e747-0019-000000000001";


		new public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("7e4117e5-4711-e747-0019-000000000001");

/********** Global Instances ******************************************************
		The following constants represent the Globel Instances of ColorComponents.
		These are singleton objects that are used for enumerations, etc.
		In general, classes will refer to componentX,componentY,componentZ.
**********************************************************************************/
		public static readonly ObjectID componentX = new ObjectID("d68ef436-d891-4be1-825c-83d7cbcdb1e7");
		public static readonly ObjectID componentY = new ObjectID("95E9FBDB-C5CB-4EF0-BE0E-CDFA16D1393D");
		public static readonly ObjectID componentZ = new ObjectID("5964EEFB-A1DD-4E7C-9D32-875CF33FCD3C");



        /// <summary>
        /// Instance constructor.
        /// </summary>
        public ColorComponents(IComplexProperty parent) : base(parent)
		{
		}

		override public void _Initialize()
		{
			base._Initialize();
		}
	}
}
